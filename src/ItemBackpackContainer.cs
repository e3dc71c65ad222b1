/*
 * Holds a backpack: a capped number of numbered slots, stored as a list of SlotItem entries for
 * occupied slots only. Adding tops up existing stacks with the same item ID before it opens new
 * slots. Removing first checks the total held, then drains matching stacks in list order. The
 * public add and remove methods raise OnItemAdded or OnItemRemoved and then the inherited change
 * event, while setItem writes a slot without raising any. Serialization writes a version byte, the
 * slot cap, the entry count and each item, and the stream constructor reads them back in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

public class ItemBackpackContainer : ItemContainer
{
	/// <summary>
	/// Occupied slots only, each carrying its own SlotID; Sort is called after every append, and
	/// getFreeSlot depends on the resulting order.
	/// </summary>
	protected List<SlotItem> myItemList;
	/// <summary>
	/// Slot cap; valid slot IDs run from 0 to this value minus one.
	/// </summary>
	protected ushort mySlotAmount;

	public EventHandler<BackpackChangedEventArgs> OnItemAdded;
	public EventHandler<BackpackChangedEventArgs> OnItemRemoved;

	public ItemBackpackContainer(ushort slots)
	{
		myItemList = new List<SlotItem>();
		mySlotAmount = slots;
	}

	public ItemBackpackContainer(MemoryStream ms) : base(ms)
	{
		// Only version 0 is understood; any other byte throws before anything else is read.
		byte versioning = CUtils.ReadFromStreamByte(ms);
		if (versioning == 0)
		{
			// A stored cap outside the player start and max limits is clamped into that range, the
			// same rule setSlotAmount applies.
			mySlotAmount = CUtils.ReadFromStreamUShort(ms);
			if (mySlotAmount < CGlobals.PLAYER_START_BACKPACK_SLOTS)
				mySlotAmount = CGlobals.PLAYER_START_BACKPACK_SLOTS;
			if (mySlotAmount > CGlobals.PLAYER_MAX_BACKPACK_SLOTS)
				mySlotAmount = CGlobals.PLAYER_MAX_BACKPACK_SLOTS;

			int list_amount = CUtils.ReadFromStreamInt(ms);
			myItemList = new List<SlotItem>(list_amount);
			for (int i = 0; i < list_amount; ++i)
				myItemList.Add(new SlotItem(ms));
			// Sorted once after loading so getFreeSlot sees the same ordering as after an add.
			myItemList.Sort();
		}
		else
		{
			throw new Exception("Illegal version");
		}
	}

	public int UseableSlots
	{
		get { return mySlotAmount; }
	}

	public int EmptySlots
	{
		// Counts slots not occupied, e.g. a cap of 20 with 14 entries gives 6.
		get { return mySlotAmount - myItemList.Count; }
	}

	/// <summary>
	/// Places the item at its own SlotID, replacing an existing entry there or appending and
	/// re-sorting when the slot was empty. It returns false only for an out-of-range SlotID and
	/// raises no added, removed or change events.
	/// </summary>
	public bool setItem(SlotItem item)
	{
		if (item.SlotID < 0 || item.SlotID >= mySlotAmount)
			return false;
			
		for (int i = 0; i < myItemList.Count; ++i)
			if (myItemList[i].SlotID == item.SlotID)
			{
				myItemList[i] = item;
				return true;
			}

		myItemList.Add(item);
		myItemList.Sort();
		return true;
	}

	/// <summary>
	/// Returns null both for an out-of-range id and for an empty slot in range.
	/// </summary>
	public SlotItem getItemFromSlot(int id)
	{
		if (id < 0 || id >= mySlotAmount)
			return null;

		foreach (SlotItem si in myItemList)
			if (si.SlotID == id)
				return si;

		return null;
	}

	public int getUniqueItemSlot(ItemBase item)
	{
		if (item == null)
			return -1;

		return FindUniqueItemSlot(item);
	}

	public int getItemSlot(ItemBase item)
	{
		if (item == null)
			return -1;

		return FindItemSlot(item);
	}

	public int getItemSlot(string itemid)
	{
		if (string.IsNullOrEmpty(itemid))
			return -1;

		return FindItemSlot(itemid);
	}

	/// <summary>
	/// Looks the item up with FindUniqueItemSlot; if nothing matches, -1 goes to RemoveItemStackAt,
	/// which rejects it and returns false.
	/// </summary>
	public bool RemoveUniqueItemStack(ItemBase item)
	{
		return RemoveItemStackAt(FindUniqueItemSlot(item));
	}

	/// <summary>
	/// Removes the whole stack in slot id, reporting the stack's item and full count to
	/// OnItemRemoved before the general change event. Returns false for an out-of-range or empty
	/// slot.
	/// </summary>
	public bool RemoveItemStackAt(int id)
	{
		if (id < 0 || id >= mySlotAmount)
			return false;

		for (int i = 0; i < myItemList.Count; ++i)
		{
			if (myItemList[i].SlotID == id)
			{
				// Kept so the event can still report the stack after it leaves the list.
				SlotItem cachedItem = myItemList[i];
				myItemList.RemoveAt(i);

				if (OnItemRemoved != null)
					OnItemRemoved(this, new BackpackChangedEventArgs(cachedItem.Item, cachedItem.Count));

				sendChangeEvent();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Takes count units from one slot: more than the stack holds fails with no change, exactly the
	/// stack empties the slot, and fewer lowers the count. E.g. a stack of 8 with count 3 leaves 5
	/// and reports 3 removed.
	/// </summary>
	public bool RemoveItemAt(int id, ushort count)
	{
		if (id < 0 || id >= mySlotAmount)
			return false;

		for (int i = 0; i < myItemList.Count; ++i)
		{
			if (myItemList[i].SlotID == id)
			{
				SlotItem cachedItem = myItemList[i];

				if (count > cachedItem.Count)
					return false;

				if (count == cachedItem.Count)
					myItemList.RemoveAt(i);
				else
					myItemList[i].ChangeCount((short) -count);

				if (OnItemRemoved != null)
					OnItemRemoved(this, new BackpackChangedEventArgs(cachedItem.Item, count));

				sendChangeEvent();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first entry with this ID in list order, or null; other stacks of the same ID are
	/// not considered.
	/// </summary>
	public SlotItem FindItem(string id)
	{
		foreach (SlotItem si in myItemList)
			if (si.ID == id)
				return si;

		return null;
	}

	private int FindItemSlot(ItemBase item)
	{
		return FindItemSlot(item.ID);
	}

	private int FindItemSlot(string id)
	{
		foreach (SlotItem si in myItemList)
			if (si.ID == id)
				return si.SlotID;

		return -1;
	}

	/// <summary>
	/// Compares the stored item to the argument with == instead of comparing IDs as FindItemSlot
	/// does.
	/// </summary>
	private int FindUniqueItemSlot(ItemBase item)
	{
		foreach (SlotItem si in myItemList)
			if (si.Item == item)
				return si.SlotID;

		return -1;
	}

	public bool ContainsItems(ItemBase[] list)
	{
		return ContainsItems(convertToCountedList(list));
	}

	public bool ContainsItems(List<ItemBase> list)
	{
		return ContainsItems(convertToCountedList(list));
	}

	public bool ContainsItems(CountedItem[] list)
	{
		return ContainsItems(list.ToList());
	}

	/// <summary>
	/// True only if each entry is present; entries are checked one by one, so duplicates are not
	/// added into a larger required count, and an empty list returns true.
	/// </summary>
	public bool ContainsItems(List<CountedItem> list)
	{
		foreach (CountedItem a in list)
			if (!ContainsItem(a))
				return false;

		return true;
	}

	public bool ContainsItem(ItemBase item)
	{
		return ContainsItem(new CountedItem(item, 1));
	}

	public bool ContainsItem(CountedItem citem)
	{
		return ContainsItem(citem.Item.ID, citem.Count);
	}

	public bool ContainsItem(string id)
	{
		return ContainsItem(id, 1);
	}

	/// <summary>
	/// Sums the counts of each stack with this ID and stops once the sum reaches count. The test
	/// sits inside the loop, so an empty backpack returns false even when count is zero or less.
	/// </summary>
	public bool ContainsItem(string id, int count)
	{
		int currCount = 0;
		foreach (SlotItem si in myItemList)
		{
			if (id == si.ID)
				currCount += si.Count;
			if (currCount >= count)
				return true;
		}

		return false;
	}

	public ushort CountItem(ItemBase item)
	{
		return CountItem(item.ID);
	}

	/// <summary>
	/// Total over all stacks with this ID; the int sum is cast to ushort on return, so totals above
	/// 65535 wrap.
	/// </summary>
	public ushort CountItem(string id)
	{
		int currCount = 0;
		foreach (SlotItem si in myItemList)
		{
			if (si.ID == id)
				currCount += si.Count;
		}

		return (ushort)currCount;
	}

	public bool AddItem(ItemBase item)
	{
		return AddItem(new CountedItem(item, 1));
	}

	/// <summary>
	/// Raises OnItemAdded with the requested item and count, then the change event, only when
	/// internAddItem succeeds.
	/// </summary>
	public bool AddItem(CountedItem item)
	{
		if (internAddItem(item))
		{
			if (OnItemAdded != null)
				OnItemAdded(this, new BackpackChangedEventArgs(item.Item, item.Count));

			sendChangeEvent();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Refuses the whole add when hasSpace says it cannot fit. Stackable items first top up
	/// existing stacks with the same ID, then new slots of at most StackSize each are opened. E.g.
	/// StackSize 20, one stack of 15, adding 30: the stack fills to 20 leaving 25, a new full stack
	/// of 20 leaves 5, and a final slot of 5 returns true.
	/// </summary>
	private bool internAddItem(CountedItem item)
	{
		// Zero or negative counts succeed without changing anything, so AddItem still raises its
		// events for them.
		if (item.Count <= 0)
			return true;

		if (!hasSpace(item))
			return false;

		ushort remCount = item.Count;
		
		if (item.Item.isStackable)
		{
			foreach (SlotItem si in myItemList)
			{
				if (si.ID == item.ID)
				{
					ushort space = si.getSpace();
					// A full stack is skipped.
					if (space <= 0)
						continue;

					if (space >= remCount)
					{
						si.ChangeCount((short) remCount);
						return true;
					}
					else
					{
						si.Fill();
						remCount -= space;
					}
				}
			}
		}

		// Bounded by the slot cap; each new stack goes into the slot index getFreeSlot returns.
		while (remCount > 0 && myItemList.Count < mySlotAmount)
		{
			if (remCount <= item.Item.StackSize)
			{
				myItemList.Add(new SlotItem(getFreeSlot(), item.Item, remCount));
				myItemList.Sort();
				return true;
			}
			else
			{
				remCount -= item.Item.StackSize;
				myItemList.Add(new SlotItem(getFreeSlot(), item.Item, item.Item.StackSize));
				myItemList.Sort();
				continue;
			}
		}

		// Reached only when the slots run out before the remainder is placed.
		return false;
	}

	public bool RemoveItem(ItemBase item)
	{
		return RemoveItem(new CountedItem(item, 1));
	}

	/// <summary>
	/// Events report the requested item and count, not which stacks changed.
	/// </summary>
	public bool RemoveItem(CountedItem item)
	{
		if (internRemItem(item))
		{
			if (OnItemRemoved != null)
				OnItemRemoved(this, new BackpackChangedEventArgs(item.Item, item.Count));

			sendChangeEvent();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks the total across all stacks first, so a request larger than what is held fails
	/// without removing anything. Stacks are then drained in list order. E.g. stacks of 4 and 10
	/// with 7 requested: the 4 is removed leaving 3, then the 10 drops to 7.
	/// </summary>
	private bool internRemItem(CountedItem item)
	{
		if (item.Count <= 0)
			return true;

		int currCount = CountItem(item.ID);
		if (currCount < item.Count)
			return false;

		short remCount = (short) item.Count;
		for (int i = 0; i < myItemList.Count; ++i)
		{
			SlotItem si = myItemList[i];
			if (si.ID == item.ID)
			{
				if (si.Count >= remCount)
				{
					si.ChangeCount((short) -remCount);
					if (si.Count == 0)
						myItemList.RemoveAt(i);
					return true;
				}
				else
				{
					remCount -= (short) si.Count;
					// The i-- keeps the loop on the entry that slid into the removed position.
					myItemList.RemoveAt(i--);
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Subtracts the room left in existing stacks of the same item, rounds the rest up to whole
	/// stacks and compares that with EmptySlots. E.g. 23 units, 5 stack space, StackSize 10: 18
	/// remain, needing 1 full plus 1 partial stack, so 2 empty slots.
	/// </summary>
	public bool hasSpace(CountedItem item)
	{
		int remaining = item.Count - getRemainingStackCount(item.Item);
		if (remaining <= 0)
			return true;
		else
		{
			int stackAmount = remaining / item.StackSize;
			int freeSpaceAmount = stackAmount + (((remaining % item.StackSize) != 0) ? 1 : 0);
			return (EmptySlots >= freeSpaceAmount);
		}
	}

	/// <summary>
	/// Goes through setSlotAmount, so the cap stops at the player maximum.
	/// </summary>
	public void increaseSlotAmount()
	{
		setSlotAmount((ushort) (mySlotAmount + 1));
	}

	/// <summary>
	/// Clamps to the player start and max slot limits and raises the change event even when the
	/// value is unchanged.
	/// </summary>
	public void setSlotAmount(ushort newAmount)
	{
		if (newAmount < CGlobals.PLAYER_START_BACKPACK_SLOTS)
			newAmount = CGlobals.PLAYER_START_BACKPACK_SLOTS;
		if (newAmount > CGlobals.PLAYER_MAX_BACKPACK_SLOTS)
			newAmount = CGlobals.PLAYER_MAX_BACKPACK_SLOTS;
		mySlotAmount = newAmount;
		sendChangeEvent();
	}

	/// <summary>
	/// Returns the first list position whose entry's SlotID differs from that position, else the
	/// list length. With entries in ascending SlotID order this is the lowest gap: slots 0, 1, 3
	/// give 2, and 0, 1, 2 give 3.
	/// </summary>
	protected int getFreeSlot()
	{
		for (int i = 0; i < myItemList.Count; ++i)
			if (myItemList[i].SlotID != i)
				return i;
		return myItemList.Count;
	}

	/// <summary>
	/// Free room across existing stacks of this item's ID; non-stackable items report 0, so
	/// hasSpace needs whole slots for them.
	/// </summary>
	protected int getRemainingStackCount(ItemBase item)
	{
		if (!item.isStackable)
			return 0;

		int count = 0;
		foreach (SlotItem si in myItemList)
			if (si.ID == item.ID)
				count += si.getSpace();

		return count;
	}

	/// <summary>
	/// Sorts before writing; the layout must match the stream constructor: version 0, slot cap,
	/// entry count, then each SlotItem.
	/// </summary>
	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);
		CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, mySlotAmount);

			myItemList.Sort();
			CUtils.WriteToStream(ms, myItemList.Count);
			for (int i = 0; i < myItemList.Count; ++i)
				myItemList[i].Serialize(ms);
	}

	public override void Read(UdpKit.UdpPacket packet)
	{
		base.Read(packet);
	}

	public override void Write(UdpKit.UdpPacket packet)
	{
		base.Write(packet);
	}
}
