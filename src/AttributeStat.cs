/*
 * Adds a linked part to a modifiable stat: the sum of its linkers' Values, added onto the
 * inherited BaseValue. The sum is rebuilt from zero whenever a linker is added, removed or
 * cleared, or raises OnValueChange. Each rebuild ends with triggerValueChange.
 */
using System;
using System.Collections.Generic;

public class AttributeStat : ModifiableStat, IStatLinkable
{
    private List<StatLinkerBase> m_statLinkers;
    private float m_linkedValue;

	public AttributeStat() : base()
	{
		m_statLinkers = new List<StatLinkerBase>();
	}

	public float LinkedValue
	{
		get
		{
			return m_linkedValue;
		}
	}

	public override float BaseValue
	{
		get
		{
			return base.BaseValue + LinkedValue;
		}
	}

	public void addLinker(StatLinkerBase linker)
	{
		m_statLinkers.Add(linker);
		linker.OnValueChange += OnLinkerValueChange;
		updateLinkers();
	}

	public void removeLinker(StatLinkerBase linker)
	{
		m_statLinkers.Remove(linker);
		linker.OnValueChange -= OnLinkerValueChange;
		updateLinkers();
	}

	/// <summary>
	/// Unsubscribes each linker before emptying the list, so a removed linker can no longer call
	/// updateLinkers on this stat.
	/// </summary>
	public void clearLinkers()
	{
		foreach (var linker in m_statLinkers)
		{
			linker.OnValueChange -= OnLinkerValueChange;
		}
		m_statLinkers.Clear();
		updateLinkers();
	}

	/// <summary>
	/// Example: linkers worth 5 and 2.5 with an inherited base of 100 give a LinkedValue of 7.5 and
	/// a BaseValue of 107.5.
	/// </summary>
	public void updateLinkers()
	{
		m_linkedValue = 0;
		foreach (var linker in m_statLinkers)
		{
			m_linkedValue += linker.Value;
		}

		triggerValueChange();
	}

    void OnLinkerValueChange(object sender, EventArgs args)
    {
        updateLinkers();
    }
}
