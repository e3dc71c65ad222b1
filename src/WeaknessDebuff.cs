/*
 * Stackable debuff, reported as negative, that cuts the damage its holder inflicts by one percent
 * per stack. It works through a listener on the final stage of DamageInflictedEvent, present only
 * between activation and deactivation.
 */
using UnityEngine;

[FactoryObject("Weakness", 16)]
public class WeaknessDebuff : BaseStackableBuff
{
	public WeaknessDebuff(string name, int id): base(name, id)
	{
	}

	public override bool IsPositive
	{
        get { return false; }
	}

    protected override void OnActivateStackableEffect()
    {
        BaseManager<EventManager>.Instance.addListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageInflictedEvent, OnDamage);
    }
    protected override void OnDeactivateStackableEffect()
    {
        BaseManager<EventManager>.Instance.remListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageInflictedEvent, OnDamage);
    }

    private void OnDamage(WorldEntity entity, BaseEvent evnt)
    {
        DamageEvent damageEvnt = evnt as DamageEvent;
        if (entity == null || damageEvnt == null)
        {
            return;
        }

        // Four stacks give 0.96, so 150 damage becomes 144.
        damageEvnt.FinalDamage *= 1.0f - 0.01f * CurrentStacks;
    }
}
