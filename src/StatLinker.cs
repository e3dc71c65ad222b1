/*
 * Links a source stat into a derived value. The base class re-raises the source's change event as
 * its own OnValueChange. StatLinkerBasic computes Value as the source's Value times a fixed ratio.
 */
using System;

public abstract class StatLinkerBase : IStatValueChange
{
	private BaseStat m_stat;

	public StatLinkerBase(BaseStat stat)
	{
		m_stat = stat;
		// Only sources implementing IStatValueChange are listened to; others still give a Value
		// but never notify.
		var stat2 = m_stat as IStatValueChange;
		if (stat2 != null)
		{
			stat2.OnValueChange += OnLinkedStatValueChange;
		}
	}

	public event EventHandler OnValueChange;

	public BaseStat Stat
	{
		get
		{
			return m_stat;
		}
	}

	public abstract float Value
	{
		get;
	}

    void OnLinkedStatValueChange(object sender, EventArgs args)
    {
        if (OnValueChange != null)
        {
            OnValueChange(this, args);
        }
    }
}

public class StatLinkerBasic : StatLinkerBase
{
    private float m_ratio;

    public StatLinkerBasic(BaseStat stat, float ratio) : base(stat)
    {
        m_ratio = ratio;
    }

    public override float Value
    {
        get
        {
            // A ratio of 0.5 on a source worth 20 gives 10.
            return Stat.Value * m_ratio;
        }
    }
}
