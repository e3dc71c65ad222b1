/*
 * Resends the calling player's character inventory update.
 */
using UnityEngine;

[ChatCommand("refresh", "Refreh", EServerRank.User)]
public class RefreshChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        MultiplayerGameManager.sendCharacterInventoryUpdate(CurPlayer);
    }
}
