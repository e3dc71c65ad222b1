/// <summary>
/// Developer-only ban and unban aliases that reply with a fixed notice only.
/// </summary>
[ChatCommand(new string[] { "ban", "unban" }, "todo", EServerRank.Developer)]
public class BanChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        this.SendResponse("Ban/Unban command is not implemented yet.");
    }
}
