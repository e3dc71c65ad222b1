using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Stat whose value is its base with modifiers applied in their Order; a non-stacking modifier
/// counts only when no other non-stacking modifier of the same Order has a higher value.
/// </summary>
public class ModifiableStat : BaseStat, IStatModifiable, IStatValueChange
{
    private List<StatModifierBase> m_statMods;

    public ModifiableStat() : base()
    {
        m_statMods = new List<StatModifierBase>();
    }

    public event EventHandler OnValueChange;

    public override float Value
    {
        get { return ModifiedValue; }
    }

    public override float BaseValue
    {
        get { return base.BaseValue; }
        set
        {
            base.BaseValue = value;
            triggerValueChange();
        }
    }

    public float ModifiedValue
    {
        get
        {
            float statValue = BaseValue;
            float modValue = 0f;
            foreach (StatModifierBase mod in m_statMods.OrderBy(m => m.Order))
            {
                if (mod.Stacks || !m_statMods.Any(o => o != mod && !o.Stacks && o.Order == mod.Order
                    && (o.Value > mod.Value || (o.Value == mod.Value && m_statMods.IndexOf(o) < m_statMods.IndexOf(mod)))))
                {
                    modValue = mod.applyModifier(statValue, modValue, mod.Value);
                }
            }
            return statValue + modValue;
        }
    }

    public void addModifier(StatModifierBase mod, bool update)
    {
        m_statMods.Add(mod);
        mod.OnValueChange += OnModValueChange;
        if (update) updateModifiers();
    }

    public void removeModifier(StatModifierBase mod, bool update)
    {
        if (m_statMods.Remove(mod)) mod.OnValueChange -= OnModValueChange;
        if (update) updateModifiers();
    }

    public void clearModifiers(bool update)
    {
        foreach (StatModifierBase mod in m_statMods) mod.OnValueChange -= OnModValueChange;
        m_statMods.Clear();
        if (update) updateModifiers();
    }

    /// <summary>
    /// The value is computed on read, so this only tells the listeners.
    /// </summary>
    public void updateModifiers()
    {
        triggerValueChange();
    }

    protected void triggerValueChange()
    {
        if (OnValueChange != null) OnValueChange(this, EventArgs.Empty);
    }

    void OnModValueChange(object sender, EventArgs args)
    {
        updateModifiers();
    }
}
