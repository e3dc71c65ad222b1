/*
 * Teleports the caller or a named player to a biome given by grid coordinates. Execute sorts out
 * which form was used and passes two or three coordinate arguments to teleport. Teleport parses
 * them, can add the target's current biome, checks the range and moves the target.
 */
using System.Text;
using UnityEngine;

[ChatCommand("tpb", "Teleport to biomes", EServerRank.Developer)]
public class TPBChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            StringBuilder usageText = new StringBuilder();
            usageText.AppendLine("/{0} [x] [y] [?(r/rel)]");
            usageText.AppendLine("/{0} [player] to [x] [y] [?(r/rel)]");
            SendResponse(usageText.ToString(), CurCommand);
            return;
        }

        // "[player] to [x] [y]" needs at least four words. Popping the first two leaves teleport
        // the same layout as the self form.
        if (args.Length >= 4 && args[1] == "to")
        {
            Player target = getPlayer(args[0]);
            if (target == null)
            { return; } 
            teleport(target, ArgsConverter.popElementsFromBeginning(args, 2));
            return;
        }

        // Any other input with two or more words is read as coordinates for the caller. So "a to
        // b" fails with an invalid X-coordinate error.
        if (args.Length >= 2)
        {
            teleport(CurPlayer, args);
            return;
        }
        SendErrorResponse("Wrong use of /{0}-command!", CurCommand);
    }

    private void teleport(Player target, string[] args)
    {
        int bX;
        int bY;
        // Any third word starting with "r", such as "r" or "rel", makes the coordinates an offset
        // from the target's current biome.
        bool rel = args.Length >= 3 && args[2].StartsWith("r");
        if (args.Length < 2)
        { SendErrorResponse("You need to specify biome coordinates!");  }
        else if (!setValue(out bX, args[0], 0,0,false, false))
        { SendErrorResponse("X-Coord is invalid!"); }
        else if (!setValue(out bY, args[1], 0, 0, false, false))
        { SendErrorResponse("Y-Coord is invalid!"); }
        else
        {
            if (rel)
            {
                // For example, a target in biome 5 that sends "-2 0 r" ends up with bX = 3.
                bX += TalDoriaWorldGen.TransformWorldCoordToBiomeID(target.Position.x);  // adding current X biome pos
                bY += TalDoriaWorldGen.TransformWorldCoordToBiomeID(target.Position.z);  // adding current Y biome pos
            }

            // The range check comes after the relative offset, so the final coordinates must lie
            // between -99 and 99.
            if (Mathf.Abs(bX) >= 100 || Mathf.Abs(bY) >= 100)
            { SendErrorResponse("Biome coords need to be inbetween -99 and 99!"); }
            else
            {
                WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt((short)bX, (short)bY);
                // The target lands half a biome side from BiomePosition on both axes, at height
                // argument 0, in the biome's region.
                EntityManager.TeleportEntityToWorld(target, biome.BiomePosition + new Vector2(TalDoriaWorldGen.BiomeSideSizeHalf, TalDoriaWorldGen.BiomeSideSizeHalf), 0f, biome.RegionID);
                if (target == CurPlayer)
                { SendResponse("Successfully teleported to biome at {0}/{1}! (Biome Type: {2}, Variant: {3})", bX, bY, biome.BiomeType, biome.GetType()); }
                else
                { SendResponse("Successfully teleported {0} to biome at {1}/{2}! (Biome Type: {3}, Variant: {4})", target.PlayerName, bX, bY, biome.BiomeType, biome.GetType()); }
            }
        }
        return;
    }
}
