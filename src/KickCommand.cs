/*
 * Handles the Gamemaster "kick" command: it resolves the name with getPlayer, refuses to kick the
 * caller, then finds that player's network connection in the session and disconnects it.
 */
using System.Text;

[ChatCommandAttribute("kick", "todo", EServerRank.Gamemaster)]
public class KickCommand : BaseChatCommand
{
    public KickCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        if (args.Length == 0)
        {
            var helpText = new StringBuilder();
            helpText.AppendLine("/{0} [name]");
            SendResponse(helpText.ToString(), CurCommand);

            return;
        }

        Player p = getPlayer(args[0]);
        // A null from getPlayer ends the command without a message from this method.
        if (p == null) return;
        if (p == CurPlayer) 
        {
            SendResponse("You cannot kick yourself from the server!");
            return;
        }

        BoltConnection con = GameVars.Session.getConnectionFromPlayer(p);
        if (con == null)
        {
            SendResponse("You cannot kick the server!");
            return;
        }
        con.Disconnect();
    }
}
