/*
 * Stackable debuff, reported as negative, that raises the damage its holder receives by one
 * percent per stack. It works through a listener on the final stage of DamageReceivedEvent,
 * attached on activation and detached on deactivation.
 */
using UnityEngine;

[FactoryObject("Vulnerable", 10)]
public class VulnerableDebuff : BaseStackableBuff
{
	public VulnerableDebuff(string name, int id): base(name, id)
	{
	}

	public override bool IsPositive
	{
        get { return false; }
	}

    protected override void OnActivateStackableEffect()
    {
        BaseManager<EventManager>.Instance.addListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageReceivedEvent, OnDamage);
    }
    protected override void OnDeactivateStackableEffect()
    {
        BaseManager<EventManager>.Instance.remListener(myLiving, EventManager.EConditionType.Final, EventManager.EEventType.DamageReceivedEvent, OnDamage);
    }

    private void OnDamage(WorldEntity entity, BaseEvent evnt)
    {
        DamageEvent damageEvnt = evnt as DamageEvent;
        // Ignores events without an entity or of a type other than DamageEvent.
        if(entity == null || damageEvnt == null)
        {
            return;
        }

        // Ten stacks give 1.10, so 50 damage becomes 55.
        damageEvnt.FinalDamage *= 1.0f + 0.01f * CurrentStacks;
    }
}
