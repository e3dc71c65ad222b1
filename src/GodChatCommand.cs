/// <summary>
/// Toggles invulnerability for the caller or a named player. The god alias sets IsInvulnerable and
/// any other alias clears it, and the reply wording depends on whether the target is the caller.
/// </summary>
[ChatCommand(new string[] { "god", "ungod" }, "todo", EServerRank.Developer)]
public class GodChatCommand : BaseChatCommand
{
    protected override void Execute(string[] args)
    {
        Player p;
        // No argument targets the caller. An unknown name has already been reported to the caller.
        if (!this.TryGetPlayer(args, 0, 1, out p))
            return;

        if (this.CurCommand == "god")
        {
            p.IsInvulnerable = true;

            if (p == this.CurPlayer)
                this.SendResponse("You are now in god mode!");
            else
                this.SendResponse("{0} is now in god mode!", p.PlayerName);
        }
        else
        {
            p.IsInvulnerable = false;

            if (p == this.CurPlayer)
                this.SendResponse("You are no longer in god mode!");
            else
                this.SendResponse("{0} is no longer in god mode!", p.PlayerName);
        }
    }
}
