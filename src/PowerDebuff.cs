/*
 * Stackable effect on outgoing damage: while active, it hooks the final stage of
 * DamageInflictedEvent for its holder and raises each hit by one percent per stack.
 */
using UnityEngine;

[FactoryObject("Power", 13)]
public class PowerDebuff : BaseStackableBuff
{
	public PowerDebuff(string name, int id): base(name, id)
	{
	}

    protected override void OnActivateStackableEffect()
    {
        BaseManager<EventManager>.Instance.addListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageInflictedEvent, OnDamage);
    }
    protected override void OnDeactivateStackableEffect()
    {
        // Mirrors the addListener call argument for argument, so the same listener is detached.
        BaseManager<EventManager>.Instance.remListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageInflictedEvent, OnDamage);
    }

    private void OnDamage(WorldEntity entity, BaseEvent evnt)
    {
        DamageEvent damageEvnt = evnt as DamageEvent;
        if (entity == null || damageEvnt == null)
        {
            return;
        }

        // Five stacks give 1.05, so 200 damage becomes 210.
        damageEvnt.FinalDamage *= 1.0f + 0.01f * CurrentStacks;
    }
}
