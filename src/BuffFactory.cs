/// <summary>
/// Buff factory whose helper applies a buff to a living: a unique buff replaces any existing buff
/// with its ID, and a stackable buff merges into a matching existing one.
/// </summary>
[Factory(true)]
public class BuffFactory : BaseFactory<BuffFactory, BaseBuff> {
    public static void applyBuffTo(BaseBuff bb, Living liv) {
        if(bb == null) { return; }
        if(bb.IsUniqueBuff) {
            BaseBuff b = liv.findBuff(bb.ID);
            if(b != null) {
                b.CancelBuff();
                liv.remBuff(b);
            }
        }

        // add stacks to existing stackable buff or add new buff
        BaseStackableBuff bsb = bb as BaseStackableBuff;
        if(bsb != null) {
            BaseStackableBuff b = liv.findBuff(bsb.ID) as BaseStackableBuff;
            if(b != null) {
                // Merging needs server, singleplayer or a local buff; otherwise the new buff is
                // added as well.
                if(GameVars.Session.IsServerOrSingleplayer || b.IsLocalBuff) {
                    b.AddStacks(bsb.Duration, bsb.CurrentStacks);
                    return;
                }
            }
        }
        liv.addBuff(bb);
    }
}
