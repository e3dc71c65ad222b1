/*
 * Saves the session; the argument "forced" passes true to SaveGame, while any other or no argument
 * uses the default call.
 */
using UnityEngine;

[ChatCommand("save", "Saves world and player data", EServerRank.Gamemaster)]
public class SaveChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        if (args.Length > 0 && args[0] == "forced")
        { // forced save -> create a snapshot of the savegame environment
            GameVars.Session.SaveGame(true);
			SendResponse("Saved world!");
        }
        else
        {
            GameVars.Session.SaveGame();
			// The reply only says saving started, unlike the forced branch.
			SendResponse("Started world saving process!");
        }
    }
}
