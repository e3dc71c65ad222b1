using System;

/// <summary>
/// Attribute with a current value kept between 0 and Value (health, mana...). A lower maximum
/// pulls the current value down unless the stat is frozen.
/// </summary>
public class VitalStat : AttributeStat, IStatCurrentValueChange
{
    private float m_currentValue;

    public VitalStat() : base()
    {
        OnValueChange += OnMaxValueChange;
    }

    public event EventHandler OnCurrentValueChange;

    public bool Freezed;

    public float CurrentValue
    {
        get { return m_currentValue; }
        set
        {
            float v = Math.Max(0f, Math.Min(value, Value));
            if (v == m_currentValue) return;
            m_currentValue = v;
            if (OnCurrentValueChange != null) OnCurrentValueChange(this, EventArgs.Empty);
        }
    }

    public bool isMax { get { return m_currentValue >= Value; } }

    public bool isZero { get { return m_currentValue <= 0f; } }

    public float missingToFull { get { return Value - m_currentValue; } }

    public void SetValueCurrentToMax()
    {
        CurrentValue = Value;
    }

    void OnMaxValueChange(object sender, EventArgs e)
    {
        if (!Freezed && m_currentValue > Value) CurrentValue = Value;
    }
}
