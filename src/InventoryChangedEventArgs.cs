/*
 * Event arguments that carry a single slot index to event handlers.
 */
using System
   .Collections;
using UnityEngine;

public class InventoryChangedEventArgs : System.EventArgs
{
	public int Slot;

	public InventoryChangedEventArgs(int slot)
	{
		Slot = slot;
	}
}
