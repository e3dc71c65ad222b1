/*
 * Casts the evade skill once per key press, and only while the living is neither frozen nor
 * already using a skill.
 */
using UnityEngine;

[FactoryObject("Evade")]
public class EvadeCommand : BaseCommand {
    public EvadeCommand(string name)
        : base(name)
    {
    }
    protected override bool Requirement() {
        if(myLiving.IsFreezed) { return false; }
		if(myLiving.IsUsingSkill) { return false; }
		return myAdapter.checkInput(AdapterNames.ACTION_EVADE, false);
    }

    protected override bool Command()
    {
        return myLiving.castSkill(CGlobals.SKILL_NAMES_EVADE, Vector3.zero);
    }
}
