/// <summary>
/// Talking-only NPC registered as "Joker". Every override just forwards to NPCBaseType, so it
/// behaves like a plain NPC with text lines.
/// </summary>
[FactoryObject("Joker")]
public class NPCJokerType : NPCBaseType
{
    public NPCJokerType(string name)
        : base(name)
    {

    }

    public override bool CanBeInteractedWith
    {
        get
        {
            return base.CanBeInteractedWith;
        }
    }

    public override bool Interact(Player p)
    {
        return base.Interact(p);
    }

    protected override bool InteractLastLine(Player p)
    {
        return base.InteractLastLine(p);
    }

}
