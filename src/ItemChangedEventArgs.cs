/*
 * Event args pairing a changed CountedItem with the cause of the change.
 */
using System;

public class ItemChangedEventArgs : EventArgs {
	public CountedItem Item;
	public ECauseReason Reason;

	public ItemChangedEventArgs ( CountedItem item, ECauseReason reason)
	{
		this.Item = item;
		this.Reason = reason;
	}
}
