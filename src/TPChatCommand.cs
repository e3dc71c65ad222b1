/*
 * Teleports players onto another player's position, region, dungeon and rotation. The first word
 * selects the form: "to X" moves the caller, "all ... X" moves everyone else, and "A to B" moves
 * one named player. A usage text is returned when no arguments are given.
 */
using System.Text;

[ChatCommand("tp", "Teleport players to player", EServerRank.Developer)]
public class TPChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            StringBuilder usageText = new StringBuilder();
            usageText.AppendLine("/{0} to [player]");
            usageText.AppendLine("/{0} [player] to [player]");
            usageText.AppendLine("/{0} all to [player]");
            SendResponse(usageText.ToString(), CurCommand);
            return;
        }

        Player localP = CurPlayer;
        Player otherp = null;
        // "to" and "all" are reserved first words, so a player with either name can only be a
        // target.
        switch (args[0])
        {
            case "to":
                if (!TryGetPlayer(args, 1, 2, out otherp)) {  return; }
                // The success message goes out before the teleport call.
                SendResponse("Successfully teleported to {0}!", otherp.PlayerName);
                localP.doTeleportation(otherp.Position, otherp.RegionID, otherp.DungeonID, otherp.RotationValue);
                break;
            case "all":
                // The target is read from the third word, so the second word is not checked.
                if (!TryGetPlayer(args, 2, 3, out otherp)) {  return; } //noone to tp to 
                SendResponse("Successfully teleported all players to {0}!", otherp.PlayerName);
                var pla = EntityManager.Instance.getAllPlayer();
                foreach (var player in pla)
                {
                    // The target is skipped so it does not teleport onto itself.
                    if (player == otherp)
                    { continue; }
                    player.doTeleportation(otherp.Position, otherp.RegionID, otherp.DungeonID, otherp.RotationValue);
                }
                break;
            default:
                // The default form needs "to" as its second word.
                if (args.Length < 3 || args[1] != "to")
                {
                    SendErrorResponse("Wrong use of /{0}-command!", CurCommand);
                    return;
                }
                // localP is overwritten here, so the caller is not moved in this form.
                if (!TryGetPlayer(args, 0,3, out localP)) { return; }
                if (!TryGetPlayer(args, 2,3, out otherp)) { return; }
                SendResponse("Successfully teleported {0} to {1}!", localP.PlayerName, otherp.PlayerName);
                localP.doTeleportation(otherp.Position, otherp.RegionID, otherp.DungeonID, otherp.RotationValue);
                break;
        }
    }
}
