/*
 * Answers the "list" command, which is open to User rank, with a header line followed by one line
 * per online player, each written with its rank by ChatManager.
 */
using System.Collections.Generic;
using System.Text;

[ChatCommandAttribute("list", "List of players, which are online", EServerRank.User)]
public class ListChatCommand : BaseChatCommand
{
    public ListChatCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        var text = new StringBuilder();
        text.Append("Players online:\r\n");

        // Starts false and turns true after the first player, so the CRLF separator goes before
        // every player except the first.
        bool isFirst = false;

        foreach (Player p in EntityManager.Instance.getAllPlayer())
        {
            if (isFirst)
                text.Append("\r\n");

            isFirst = true;

            ChatManager.appendPlayerNameWithRank(text, p, false);
        }

        SendResponse(text.ToString());
    }
}
