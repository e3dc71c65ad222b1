/*
 * Event carrying an amount of healing, its sender and its skill. MaxPossibleHeal and FinalHeal
 * start at zero for the processing code to fill in.
 */
using UnityEngine;

public class HealEvent : BaseEvent
{
    public float HealAmount;
    public WorldEntity Sender;
    
    public LivingSkill Skill;

    public float MaxPossibleHeal;
    public float FinalHeal;

    public HealEvent(float amount,
                        WorldEntity sender,
                        LivingSkill skill)
    {
        HealAmount = amount;
        Sender = sender;
        Skill = skill;

        MaxPossibleHeal = 0;
        FinalHeal = 0;
    }
}
