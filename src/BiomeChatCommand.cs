/*
 * Developer command that works on the biome under the caller. Each subcommand first resolves that
 * biome and then does one of these: teleports into or out of its dungeons, teleports to one of its
 * points of interest, lists POIs by reflecting over prefab enums, scans neighbouring biome
 * coordinates for a type-name match, or reports counts. POI numbers typed or shown to the user are
 * object IDs minus 200, and tppoi, poilist and info all use this mapping.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

[ChatCommand("biome", "Biome info and teleport", EServerRank.Developer)]
public class BiomeChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        // With no subcommand it sends the usage list. {0} becomes the command word, which is left
        // unbolded because it equals CurCommand.
        if (args.Length == 0)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("/{0} tpdungeon [id] - Teleport to dungeon");
            sb.AppendLine("/{0} tpood - Teleport out of dungeon");
            sb.AppendLine("/{0} tppoi [id] - Teleport to a specific POI");
            sb.AppendLine("/{0} poilist - Retrieve POI list");
            sb.AppendLine("/{0} search [biometype] [?radius=1]");
            sb.AppendLine("/{0} info - Retrieve biome info");

            this.SendResponse(sb.ToString(), this.CurCommand);
            return;
        }

        // Resolved before the switch, so every subcommand works on the biome under the caller.
        // CurPlayer must be set at this point.
        WorldBiomeBase curBiome = TalDoriaWorldGen.getBiomeFromPosition(this.CurPlayer.Position);

        switch (args[0])
        {
            case "tpdungeon":

                int id;
                if (args.Length < 2 || !int.TryParse(args[1], out id))
                {
                    this.SendErrorResponse("Invalid id parameter!");
                    break;
                }

                if (id < 0)
                {
                    this.SendErrorResponse("ID need to be positive!");
                    break;
                }

                string[] dungIDs = curBiome.getDungeonIDList();

                // Valid IDs run from 0 to Length-1. With three dungeons, 3 is rejected with
                // "cannot be greater than 2".
                if (id >= dungIDs.Length)
                {
                    this.SendErrorResponse("ID cannot be greater than {0}!", dungIDs.Length - 1);
                    break;
                }

                EntityManager.TeleportEntityOutOfDungeon(this.CurPlayer, curBiome.tryGetDungeon(dungIDs[id]));
                this.SendResponse("Successfully teleported to a dungeon entrance!");

                break;

            case "tpoutofdungeon":
            case "tpood":

                // Works only inside an interior. The dungeon is then found by the player's
                // DungeonID within the biome at the current position.
                if (!this.CurPlayer.IsInterior)
                {
                    this.SendErrorResponse("You need to be in a dungeon to use this commmand!");
                    break;
                }

                DungeonGeneratorBase generator = curBiome.tryGetDungeon(this.CurPlayer.DungeonID);

                if (generator == null)
                {
                    this.SendErrorResponse("Command is not useable at the moment!");
                    break;
                }

                EntityManager.TeleportEntityOutOfDungeon(this.CurPlayer, generator);
                this.SendResponse("Successfully teleported out of the dungeon!");

                break;

            case "tppoi":

                byte poiID;
                // Parsing as a byte already rejects negatives and values above 255.
                if (args.Length < 2 || !byte.TryParse(args[1], out poiID))
                {
                    this.SendErrorResponse("Invalid id parameter!");
                    break;
                }

                if (poiID > 56)
                {
                    this.SendErrorResponse("ID need to be in range of 0 - " + 56 + "!");
                    break;
                }

                // Moves the user's number into the object ID range: 5 becomes 205.
                poiID += 200;

                List<WorldBiomeBase.HugeObjectDefinition> pois = curBiome.HugeObjectsDefinitions;

                // The first definition with that ObjectID wins. The target is BiomePosition plus
                // its Position, with its Rotation and the biome's region, and the return skips the
                // not-found error.
                foreach (WorldBiomeBase.HugeObjectDefinition poi in pois)
                {
                    if (poi.ObjectID == poiID)
                    {
                        EntityManager.TeleportEntityToWorld(this.CurPlayer, curBiome.BiomePosition + poi.Position, poi.Rotation, curBiome.RegionID);
                        this.SendResponse("Successfully teleported to POI!");
                        return;
                    }
                }

                this.SendErrorResponse("Could not find POI {0}!", poiID - 200);

                break;

            case "poilist":

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("POI-List for [" + curBiome.BiomeType + "]:");

                // Finds the prefab list type whose BiomePrefabListAttribute matches this biome. It
                // then reads that type's nested enum, reached by the CLR name Outer+Prefabs, and
                // prints each constant of 200 or more as value minus 200 followed by its name.
                Assembly myAssm = Assembly.GetExecutingAssembly();
                foreach (System.Type t in CUtils.GetTypesWithAttribute<BiomePrefabListAttribute>(myAssm))
                {
                    object[] attrs = t.GetCustomAttributes(typeof(BiomePrefabListAttribute), false);
                    if (attrs.Length > 0)
                    {
                        BiomePrefabListAttribute att = (BiomePrefabListAttribute)attrs[0];

                        if (att.Biome != curBiome.BiomeType)
                            continue;

                        System.Type enumType = System.Type.GetType(t.ToString() + "+Prefabs");

                        if (enumType == null)
                        {
                            // A missing enum is only logged to the Unity console before returning,
                            // so the caller gets no reply.
                            Debug.LogError("Could not find '" + t.ToString() + ".Prefabs' enum with a prefab-id list...");
                            return;
                        }

                        FieldInfo[] fields = enumType.GetFields();

                        foreach (FieldInfo field in fields)
                        {
                            // Every enum type exposes its backing field value__. That field is not
                            // a constant, so it is skipped here; GetRawConstantValue would throw
                            // on it.
                            if (field.Name.Equals("value__"))
                                continue;

                            if ((int)field.GetRawConstantValue() < 200)
                                continue;

                            sb.AppendLine(((int)field.GetRawConstantValue() - 200) + ": " + field.Name);
                        }
                        // Only the first matching prefab list type is listed.
                        break;
                    }
                }

                this.SendResponse(sb.ToString());

                break;

            case "search":

                int radius = 1;

                if (args.Length < 2)
                {
                    this.SendErrorResponse("You need to specify a search string!");
                    break;
                }

                // The optional third argument replaces the default radius of 1, and the allowed
                // range is 1 to 3.
                if (args.Length >= 3 && !int.TryParse(args[2], out radius))
                {
                    this.SendErrorResponse("Invalid radius parameter!");
                    break;
                }

                if (radius < 1 || radius > 3)
                {
                    this.SendErrorResponse("Radius need to be beteween 1 and 3!");
                    break;
                }

                string searchFor = args[1].Trim().ToLower();

                StringBuilder res = new StringBuilder();

                // Scans a (2r+1) by (2r+1) block of biome coordinates around the current one,
                // including the current one: 9 biomes at radius 1, 49 at radius 3.
                for (int ox = -radius; ox <= radius; ox++)
                {
                    for (int oy = -radius; oy <= radius; oy++)
                    {
                        WorldBiomeBase b = TalDoriaWorldGen.getBiomeAt((short)(curBiome.BiomeCoord.X + ox), (short)(curBiome.BiomeCoord.Y + oy));

                        // Case-insensitive substring match against the generator's full type name.
                        if (b.GetType().ToString().ToLower().IndexOf(searchFor) >= 0)
                        {
                            if (res.Length > 0)
                                res.AppendLine();
                            res.Append("[<b>" + b.GetType().ToString() + "</b>] found at [<b>" + b.BiomeCoord.X + "," + b.BiomeCoord.Y + "</b>]!");
                        }
                    }
                }

                if (res.Length == 0)
                    this.SendErrorResponse("Could not find any biome with the search string.");
                else
                    this.SendResponse(res.ToString());

                break;

            case "info":

                string[] dungeons = curBiome.getDungeonIDList();
                int poiCount = 0;

                List<WorldBiomeBase.HugeObjectDefinition> poii = curBiome.HugeObjectsDefinitions;
                foreach (WorldBiomeBase.HugeObjectDefinition poi in poii)
                {
                    // Counts only definitions at or above 200, the same offset that tppoi and
                    // poilist use.
                    if (poi.ObjectID >= 200)
                        poiCount++;
                }

                this.SendResponse("Biome-Type: " + curBiome.BiomeType + " (Generator: " + curBiome.GetType() + ") - " + dungeons.Length + " dungeons are placed - " + poiCount + " POIs are placed!");

                break;

            default:

                this.SendErrorResponse("Unknown subcommand {0}.", args[0]);
                break;
        }
    }

    private Mob spawnMob(string dbID, Vector3 position, ushort level, EMobStage stage, float difficulty)
    {
        WorldBiomeBase biome = TalDoriaWorldGen.getBiomeFromPosition(position);

        if (biome == null)
            return null;

        return MobDatabase.Instance.SpawnMob(dbID, position, level, stage, difficulty, biome.RegionID);
    }
}
