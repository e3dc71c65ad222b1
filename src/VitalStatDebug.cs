/*
 * Subscribes to its own OnValueChange on construction and logs the current, full, linked and
 * modified values each time it fires.
 */
using System;
using UnityEngine;

public class VitalStatDebug : VitalStat
{
	public VitalStatDebug() : base()
	{
		OnValueChange += Stat_OnValueChange;
	}

	~VitalStatDebug()
	{
		OnValueChange -= Stat_OnValueChange;
	}

	void Stat_OnValueChange(object sender, EventArgs e)
	{
		Debug.Log($"Stat_OnValueChange ({CurrentValue} / {Value}) [Linked: {LinkedValue}; Modified Value: {ModifiedValue}]");
	}
}
