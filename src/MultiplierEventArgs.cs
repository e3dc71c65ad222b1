/*
 * Event args carrying one float multiplier, read-only outside the constructor.
 */
using System;

public class MultiplierEventArgs : EventArgs
{
	public MultiplierEventArgs(float multiplier)
	{
		Multiplier = multiplier;
	}

	public float Multiplier
	{
		get; private set;
	}
}
