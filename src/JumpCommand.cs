/*
 * Jumps while the input is held and the living is neither frozen nor unable to jump; the result of
 * Jump decides the cooldown.
 */
using UnityEngine;

[FactoryObject("Jump")]
public class JumpCommand : BaseCommand {
    public JumpCommand(string name)
        : base(name)
    {
    }
    protected override bool Requirement() {
        if(myLiving.IsFreezed || !myLiving.CanJump) { return false; }
        return myAdapter.checkInput(AdapterNames.ACTION_JUMP, true);
    }

    protected override bool Command() {
        return myLiving.Jump();
    }
}
