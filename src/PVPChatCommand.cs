/*
 * Switches player-versus-player on or off by reassigning every player's faction, then refreshes
 * name colours.
 */
using UnityEngine;

[ChatCommand(new string[] { "pvpon", "pvpoff" }, "Activate or deactive pvp", EServerRank.Developer)]
public class PVPChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        switch (CurCommand)
        {
            case "pvpon":
                // Numbering starts at 1, so each player gets a distinct faction, e.g. three
                // players get 1, 2 and 3 in enumeration order.
                int faction = 1;
                var pl= EntityManager.Instance.getAllPlayer();
                foreach (var player in pl)
                {
                    player.FactionID = faction++;
                }
                LivingHelper.RefreshNameColor();
                break;
            case "pvpoff":
                var pl1 = EntityManager.Instance.getAllPlayer();
                foreach (var player in pl1)
                {
                    // Putting everyone back in faction 1 makes all players share one faction
                    // again.
                    player.FactionID = 1;
                }
                LivingHelper.RefreshNameColor();
                break;
        }
    }
}
