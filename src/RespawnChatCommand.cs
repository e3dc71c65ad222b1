/*
 * Kills the calling player outright so they respawn.
 */
using UnityEngine;

[ChatCommand("respawn", "You instantly die. So brutal!", EServerRank.User)]
public class RespawnChatCommand : BaseChatCommand
{
	protected override void Execute(string[] args)
	{
        CurPlayer.KillMe();
	}
}
