/*
 * Once a formula and a level stat are set, Value returns a cached formula result instead of the
 * inherited value. The cache is recomputed whenever this stat or the level stat raises
 * OnValueChange. Formulas can read PreValue to get the inherited value without the formula.
 */
using System;

public class FormulaStat : AttributeStat
{
    /// <summary>
    /// Receives this stat and the bound level stat; the result becomes Value.
    /// </summary>
    public delegate float Formula(FormulaStat stat, ModifiableStat level);

    private ModifiableStat m_myLevel;
    private Formula m_myFormula;
    private float m_calculatedValue;

    public FormulaStat() : base()
    {
        OnValueChange += Stat_OnValueChange;
    }

    public override float Value
    {
        get
        {
            if (m_myFormula != null)
            {
                return m_calculatedValue;
            }
            return base.Value;
        }
    }

    public float PreValue
    {
        get
        {
            return base.Value;
        }
    }

    ~FormulaStat()
    {
        OnValueChange -= Stat_OnValueChange;

        if (m_myLevel != null)
		{
			m_myLevel.OnValueChange -= Stat_OnValueChange;
		}
    }

    public void setFormula(ModifiableStat level, Formula formula)
    {
        m_myLevel = level;
        m_myFormula = formula;
        m_myLevel.OnValueChange += Stat_OnValueChange;
        // Fills the cache at once, because no change event has fired since the formula was set.
        Stat_OnValueChange(this, null);
    }

    /// <summary>
    /// Evaluates against another level stat without touching the cache; it throws
    /// NullReferenceException if no formula is set.
    /// </summary>
    public float getValueWithLevel(ModifiableStat level)
    {
        return m_myFormula(this, level);
    }

    /// <summary>
    /// Does nothing until setFormula has supplied both a formula and a level.
    /// </summary>
    void Stat_OnValueChange(object sender, EventArgs e)
    {
        if (m_myFormula == null || m_myLevel == null)
            return;

        m_calculatedValue = m_myFormula(this, m_myLevel);
    }
}
