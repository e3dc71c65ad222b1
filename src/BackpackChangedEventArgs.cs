/*
 * Event arguments pairing an item with a count; the constructor sets both, and nothing outside the
 * class can change them.
 */
using UnityEngine;

public class BackpackChangedEventArgs : System.EventArgs
{
	public BackpackChangedEventArgs(ItemBase item, int count)
	{
		Item = item;
		Count = count;
	}

	public ItemBase Item
	{
		get;
		private set;
	}

	public int Count
	{
		get;
		private set;
	}
}
