/*
 * Stackable effect that shrinks the damage its holder receives by one percent per stack, hooking
 * the final stage of DamageReceivedEvent for as long as it is active.
 */
using UnityEngine;

[FactoryObject("Hardened", 12)]
public class HardenedDebuff : BaseStackableBuff
{
	public HardenedDebuff(string name, int id): base(name, id)
	{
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
        if (entity == null || damageEvnt == null)
        {
            return;
        }

        // Three stacks give 1 - 0.03 = 0.97, so 100 damage becomes 97. No clamp applies here, so
        // 100 stacks give a factor of zero.
        damageEvnt.FinalDamage *= 1.0f - 0.01f * CurrentStacks;
    }
}
