/*
 * Event args naming the target entity and the DamageEvent; both are set only by the constructor.
 */
using System;

public class LivingRaiseDamageEventArgs : EventArgs
{
	public LivingRaiseDamageEventArgs(WorldEntity target, DamageEvent de)
	{
		Target = target;
		DamageEvent = de;
	}

	public WorldEntity Target
	{
		get;
		private set;
	}

	public DamageEvent DamageEvent
	{
		get;
		private set;
	}
}
