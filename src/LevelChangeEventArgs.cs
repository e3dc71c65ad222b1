/*
 * Event args carrying a level change as a signed difference.
 */
using System;

public class LevelChangeEventArgs : EventArgs
{
	public int Difference;

	public LevelChangeEventArgs(int diff)
	{
		Difference = diff;
	}
}
