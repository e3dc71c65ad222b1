/*
 * Stat modifiers are amounts with an Order, a stacking flag and a rule, applyModifier, for folding
 * the amount into an accumulated modification. The six kinds pair base and total variants with
 * add, percent and remove rules. Order ranks them 1 to 6, with percent lowest in each variant.
 */
using System;
public abstract class StatModifierBase : IStatValueChange
{
    public StatModifierBase() : this(0)
    {
    }

    public StatModifierBase(float value) : this(value, true)
    {
    }

    public StatModifierBase(float value, bool stacks)
    {
        // No subscriber exists yet, so construction raises no event.
        Value = value;
        Stacks = stacks;
    }

    public event EventHandler OnValueChange;

    /// <summary>
    /// While true, Value changes are stored without raising OnValueChange; ModifierGroup sets it
    /// around an increment.
    /// </summary>
    public bool NoUpdate;

    private float m_value;

    public float Value
    {
        get
        {
            return m_value;
        }
        set
        {
            // Assigning the current value again raises nothing.
            if (m_value != value)
            {
                m_value = value;
                if (OnValueChange != null && !NoUpdate)
                {
                    OnValueChange(this, null);
                }
            }
        }
    }

    /// <summary>
    /// Defaults to true through the shorter constructors.
    /// </summary>
    public bool Stacks { get; set; }

    public abstract int Order { get; }

    /// <summary>
    /// Returns an updated modValue from statValue, the incoming modValue and this modifier's
    /// changeValue.
    /// </summary>
    public abstract float applyModifier(float statValue, float modValue, float changeValue);
}

public class StatModifierBaseAdd : StatModifierBase
{
    public StatModifierBaseAdd(float value) : base(value)
    {

    }

    public StatModifierBaseAdd(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 2; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        // Adds the amount: modValue 20 plus changeValue 5 gives 25.
        return modValue + changeValue;
    }
}

public class StatModifierBasePercent : StatModifierBase
{
    public StatModifierBasePercent(float value) : base(value)
    {

    }

    public StatModifierBasePercent(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 1; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        // Uses changeValue as a factor: statValue 100, modValue 20 and changeValue 1.5 give 120 *
        // 1.5 - 100 = 80, so statValue plus the result is 180.
        return (statValue + modValue) * changeValue - statValue;
    }
}

public class StatModifierBaseRem : StatModifierBase
{
    public StatModifierBaseRem(float value) : base(value)
    {

    }

    public StatModifierBaseRem(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 3; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        // Subtracts the amount: modValue 20 minus changeValue 5 gives 15.
        return modValue - changeValue;
    }
}

/// <summary>
/// Same rule as StatModifierBaseAdd; only the Order differs.
/// </summary>
public class StatModifierTotalAdd : StatModifierBase
{
    public StatModifierTotalAdd(float value) : base(value)
    {

    }

    public StatModifierTotalAdd(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 5; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        return modValue + changeValue;
    }
}

/// <summary>
/// Same rule as StatModifierBasePercent; only the Order differs.
/// </summary>
public class StatModifierTotalPercent : StatModifierBase
{
    public StatModifierTotalPercent(float value) : base(value)
    {

    }

    public StatModifierTotalPercent(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 4; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        return (statValue + modValue) * changeValue - statValue;
    }
}

/// <summary>
/// Same rule as StatModifierBaseRem; only the Order differs.
/// </summary>
public class StatModifierTotalRem : StatModifierBase
{
    public StatModifierTotalRem(float value) : base(value)
    {

    }

    public StatModifierTotalRem(float value, bool stacks) : base(value, stacks)
    {
    }

    public override int Order
    {
        get { return 6; }
    }

    public override float applyModifier(float statValue, float modValue, float changeValue)
    {
        return modValue - changeValue;
    }
}
