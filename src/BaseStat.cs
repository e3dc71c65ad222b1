/// <summary>
/// Holds one float; Value reads BaseValue, and subclasses override either property to derive
/// results.
/// </summary>
public class BaseStat
{
	public BaseStat() : this(0)
	{
	}

	public BaseStat(float value) : base()
	{
		m_BaseValue = value;
	}

	private float m_BaseValue;

	public virtual float Value
	{
		get
		{
			return BaseValue;
		}
	}

	public virtual float BaseValue
	{
		get
		{
			return m_BaseValue;
		}
		set
		{
			m_BaseValue = value;
		}
	}
}
