/*
 * Player-only command that casts the skill tree's secondary skill at the player's ground target
 * while the input is held and the player is not frozen. A missing skill name or an unlearned skill
 * fails without starting a cooldown.
 */
using UnityEngine;

[FactoryObject("SecondaryAttack")]
public class SecondaryAttackCommand : BaseCommand {

	protected Player myPlayer;
    public SecondaryAttackCommand(string name)
        : base(name)
    {
    }
	
	protected override void OnInit() {
		myPlayer = myLiving as Player;
	}
	
	protected override void OnEnabled() {
		if(myPlayer == null) {
			setEnabled(false);
		}
	}

    protected override bool Requirement() {
        if (myLiving.IsFreezed) { return false; }
        return myAdapter.checkInput(AdapterNames.ACTION_SECONDARY_ATTACK, true);
    }

    protected override bool Command() {
        var secSkill = ClassHelper.getSecondarySkill(myPlayer.Skilltree);
        if(string.IsNullOrEmpty(secSkill) || !myPlayer.hasSkill(secSkill)) { return false; }
        return myLiving.castSkill(secSkill, myPlayer.getGroundTarget());
    }
}
