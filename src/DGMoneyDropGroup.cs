/*
 * Produces at most one money item per call. The amount scales with the lower of the dropper's and
 * the player's level and with the player's gold bonus stat. The class uses the base drop group
 * only for its empty drop list, whose count is written ahead of this class's version byte, factor
 * and chance. The amount also selects one of seven item IDs by size.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DGMoneyDropGroup : DGDropGroup
{
    private float m_factor;
    private float m_chance;

    public DGMoneyDropGroup(float factor, float chance = 1f) : base() 
    {
        // A negative factor becomes 0, and the chance is clamped to the 0 to 1 range; a 0 in
        // either value means no money drops.
        m_factor = Mathf.Max(0, factor);
        m_chance = Mathf.Clamp01(chance);
    }

    public DGMoneyDropGroup(MemoryStream ms) : base(ms) 
    {
        byte version = CUtils.ReadFromStreamByte(ms);

        switch (version)
        {
            case (byte)0:
                {
                    m_factor = CUtils.ReadFromStreamFloat(ms);
                    m_chance = CUtils.ReadFromStreamFloat(ms);
                    break;
                }
            default:
                throw new System.Exception("Illegal version");
        }
    }

    public override List<CountedItem> generateDrops(IDropDropper dropper, Player p)
    {
        List<CountedItem> list = new List<CountedItem>();
        if (m_factor > 0 && m_chance > 0)
        {
            // A chance of 1 drops money without a roll.
            if (m_chance >= 1 || Random.value < m_chance)
            {
                uint gold = calcGoldAmount(dropper.Level, p.Level, p.getStat(EStatType.GoldBonus).Value);
                // The money item is wrapped with a count of 1, because the gold amount is passed
                // into the item itself.
                list.Add(new CountedItem(new ItemMoney(getGoldID(gold), gold), 1));
            }
        }        
        return list;
    }

    /// <summary>
    /// Gold grows exponentially with the lower of the two levels. For example, at level 10 the base
    /// is -28 + 1.5 * 1.05^70, about 17.7, before the factor, a spread of 0.8 to 1.2, the bonus and
    /// the level modifier are applied. The result is at least 1.
    /// </summary>
    private uint calcGoldAmount(ushort dropperlevel, ushort receiverlevel, float goldbonus)
    {
        float rand = Random.value;
        // Squaring the roll skews the spread toward 0.8: a roll of 0.5 gives 0.9.
        rand = rand * rand * 0.4f + 0.8f;

        int gold = CUtils.MathRound(goldbonus * m_factor * rand *
                                    LivingHelper.getGoldModifierForPlayer(receiverlevel, dropperlevel) *
                                    (CGlobals.GOLD_DROP_BASE + CGlobals.GOLD_DROP_FACTOR * Mathf.Pow(CGlobals.GOLD_DROP_POWFACTOR, Mathf.Min(receiverlevel, dropperlevel) + CGlobals.GOLD_DROP_LEVEL_ADD)));

        return (uint)Mathf.Max(1, gold);
    }

    private string getGoldID(uint amount)
    {
        // Each tier's upper bound is inclusive, so 25 maps to Gold0 and 26 to Gold1; any amount
        // above 10000 is Gold6.
        if (amount <= 25) return "Gold0";
        else if (amount <= 100) return "Gold1";
        else if (amount <= 250) return "Gold2";
        else if (amount <= 1000) return "Gold3";
        else if (amount <= 5000) return "Gold4";
        else if (amount <= 10000) return "Gold5";

        return "Gold6";
    }

    public override void Serialize(MemoryStream ms)
    {
        base.Serialize(ms);
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, m_factor);
        CUtils.WriteToStream(ms, m_chance);
    }
}
