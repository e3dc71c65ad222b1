/*
 * Keeps a float clamped between a minimum and a maximum and reports accepted changes through
 * OnChanged.
 */
using System;

public class CappedPoints
{
	public Action<float,float,float> OnChanged;

	float m_Val;
	float m_Min;
	float m_Max;

	public CappedPoints() : this(1,0,1) {}

	public CappedPoints(float value, float min, float max) {
		m_Val = value;
		m_Min = min;
		m_Max = max;
	}

	public float Value {
		get {
			return m_Val;
		}
		set {
			m_Val = value;
			validate();
		}
	}

	public float Min {
		get {
			return m_Min;
		}
		set {
			// A minimum above the current maximum is dropped with no clamp and no event; Max
			// mirrors this.
			if ( value > m_Max )
				return;
			m_Min = value;
			validate();
		}
	}

	public float Max {
		get {
			return m_Max;
		}
		set {
			if ( value < m_Min )
				return;
			m_Max = value;
			validate();
		}
	}

	/// <summary>
	/// Clamps first, so 5 within 0 to 3 becomes 3, then fires OnChanged even when nothing moved.
	/// </summary>
	void validate() {
		if ( m_Val < m_Min )
			m_Val = m_Min;
		if ( m_Val > m_Max )
			m_Val = m_Max;

		if ( OnChanged != null ) {
			OnChanged(m_Val, m_Min, m_Max);
		}
	}
}
