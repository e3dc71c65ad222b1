/*
 * Attacks while the mob is not frozen and the attack input is held; the result of the living's
 * attack decides whether the cooldown starts.
 */
using UnityEngine;

[FactoryObject("BaseAttack")]
public class AttackCommand : BaseCommand {
    public AttackCommand(string name)
        : base(name)
    {
    }
    protected override bool Requirement() {
        if(myLiving.IsFreezed) { return false; }
        return myAdapter.checkInput(AdapterNames.ACTION_ATTACK, true);
    }

    protected override bool Command()
    {
        return myLiving.inputAttack();
    }

    
}
