/*
 * Moves a player who is not in an interior to a random point near their current position, keeping
 * rotation and region.
 */
using UnityEngine;

[ChatCommand("unstuck", "Make you port to the center of the current biome", EServerRank.User)]
public class UnstuckChatCommand : BaseChatCommand
{
	protected override void Execute(string[] args)
	{
        // Interior players are refused before any teleport.
        if (CurPlayer.IsInterior)
		{
            SendResponse("This command do not work in dungeons.");
            return;
		}
        float range = 10f;  
        // Random.value lies in [0, 1], so each axis moves by an offset between -10 and 10, e.g.
        // 0.75 gives +5.
        EntityManager.TeleportEntityToWorld(CurPlayer, new Vector2(CurPlayer.Position.x+ ((float)(2.0 * UnityEngine.Random.value)) * range- range, CurPlayer.Position.z + ((float)(2.0 * UnityEngine.Random.value)) * range - range), CurPlayer.RotationValue, CurPlayer.RegionID);
    }
}
