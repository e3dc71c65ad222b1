/// <summary>
/// Registers "mute" and "unmute" as names of one Moderator command, which only replies with a
/// not-implemented notice.
/// </summary>
[ChatCommandAttribute(new string[]{"mute", "unmute"}, "todo", EServerRank.Moderator)]
public class MuteChatCommand : BaseChatCommand
{
    public MuteChatCommand()
    {
    }

    protected override void Execute(string[] args)
    {
        SendResponse("Mute/Unmute command is not implemented yet.");
    }
}
