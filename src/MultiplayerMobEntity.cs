/*
 * Mob variant that applies the attack and movement input on the owner each simulation tick and
 * forwards mob stage changes to the Mob.
 */
using Bolt;

public class MultiplayerMobEntity : MultiplayerLivingEntity {
	#region COMPONENTS
	protected Mob myMob;
	#endregion
	public override void SimulateOwner ()
	{
		myLiving.IsBaseAttacking = Attack;
		myLiving.updateMovement (Move, Forward, Jump);
	}

	#region BOLT INIT
	public override void Attached ()
	{
		base.Attached ();
		myMob = myLiving as Mob;
		state.AddCallback ("MobStage", myMob.updateMobStage);
	}
	#endregion

}
