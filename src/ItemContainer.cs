/*
 * Shared base for item containers, which are themselves items, giving subclasses a change event
 * and helpers that turn plain item lists into CountedItem lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UdpKit;
using System.Linq;
using System;

public abstract class ItemContainer : ItemBase
{
	public EventHandler<InventoryChangedEventArgs> OnInventoryChanged;

	public ItemContainer() : base("Container", 0, 0, 1, EItemRarity.Common)
	{

	}

	public ItemContainer(MemoryStream ms) : base(ms)
	{

	}

	protected List<CountedItem> convertToCountedList(ItemBase[] list)
	{
		return convertToCountedList(list.ToList());
	}

	/// <summary>
	/// Each element becomes its own entry with count 1; duplicates are not merged.
	/// </summary>
	protected List<CountedItem> convertToCountedList(List<ItemBase> list)
	{
		List<CountedItem> newList = new List<CountedItem>();
		foreach (ItemBase ib in list)
			newList.Add(new CountedItem(ib, 1));
		return newList;
	}

	/// <summary>
	/// Null event args signal a change to the whole container; the overload below passes a slot ID.
	/// </summary>
	public void sendChangeEvent()
	{
		if (OnInventoryChanged != null)
			OnInventoryChanged(this, null);
	}

	public virtual void sendChangeEvent(int slotId)
	{
		if (OnInventoryChanged != null)
			OnInventoryChanged(this, new InventoryChangedEventArgs(slotId));
	}

	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);
	}

	public override void Read(UdpPacket packet)
	{
		base.Read(packet);
	}

	public override void Write(UdpPacket packet)
	{
		base.Write(packet);
	}
}
