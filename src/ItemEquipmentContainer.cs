/*
 * Holds a character's equipped items in a fixed 16-entry array indexed by the EEquipmentSlot
 * value, with a parallel array of style overrides used for visuals. The combined stat modifiers
 * are rebuilt from all equipped items when equipment is added or removed without the silent flag,
 * or when an equipped item raises OnValuesChanged, which is subscribed on equip and on load and
 * unsubscribed on removal. Equip checks consult the attached Living, if any, for level and, for
 * players, allowed classes and types. Durability methods roll random wear, spread repairs and
 * raise OnDurabilityChanged, gated by the global durability switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ItemEquipmentContainer : ItemContainer
{
	/// <summary>
	/// Rebuilt from scratch by refreshModifier; read through the ModifierGroup property.
	/// </summary>
	protected ModifierGroup myModifierGroup;
	/// <summary>
	/// Per-slot visual style ID at the same index as mySlotList; empty means use the item ID, NONE
	/// hides the slot.
	/// </summary>
	private String[] m_overrideStyleIDs;
	/// <summary>
	/// Indexed by (int)EEquipmentSlot; null means the slot is empty. A second ring is stored at the
	/// index after Ring.
	/// </summary>
	protected SlotItem[] mySlotList;
	/// <summary>
	/// Optional; while null, the level and type checks all pass.
	/// </summary>
	protected Living myLiving;

	public EventHandler<InventoryChangedEventArgs> OnDurabilityChanged;

	public ItemEquipmentContainer()
	{
		mySlotList = new SlotItem[16];
		m_overrideStyleIDs = new string[mySlotList.Length];
		myModifierGroup = new ModifierGroup();
	}

	public ItemEquipmentContainer(MemoryStream ms) : base(ms)
	{
		mySlotList = new SlotItem[16];
		m_overrideStyleIDs = new string[mySlotList.Length];
		myModifierGroup = new ModifierGroup();

		// Version 0 has no style IDs, so loaded slots get empty overrides; version 1 stores a
		// style ID after each present slot.
		byte a = CUtils.ReadFromStreamByte(ms);
		if (a >= 0)
		{
			for (int i = 0; i < mySlotList.Length; ++i)
			{
				bool slotPresent = CUtils.ReadFromStreamBool(ms);
				if (slotPresent)
				{
					// Each loaded item is subscribed so its later value changes rebuild the
					// modifiers, as with addEquipment.
					mySlotList[i] = new SlotItem(ms);
					((ItemEquipment) mySlotList[i].Item).OnValuesChanged += OnItemChanged;
					if (a >= 1)
					{
						m_overrideStyleIDs[i] = CUtils.ReadFromStreamString(ms);
					}
					else
					{
						m_overrideStyleIDs[i] = String.Empty;
					}
				}
			}
		}
		else
		{
			throw new Exception("Illegal version");
		}

		// Runs once after all slots are read so the modifiers match the loaded items.
		refreshModifier();
	}

	public ModifierGroup ModifierGroup
	{
		get { return myModifierGroup; }
	}

	/**
	 * Creates a temporary clone of the equipment with the newEquip applied.
	 */
	public ItemEquipmentContainer createTempCloneWith(ItemEquipment newEquip, bool alternative)
	{
		// With alternative set, a ring goes into the entry after Ring instead of Ring itself.
		int newSlot = (int)newEquip.Slot;
		if (newEquip.Slot == EEquipmentSlot.Ring && alternative)
			newSlot++;

		// The clone shares the SlotItem objects of untouched slots and has no Living, no style
		// overrides and no OnValuesChanged subscriptions; its modifier group is computed once
		// here.
		ItemEquipmentContainer newSlots = new ItemEquipmentContainer();
		for (int i = 0; i < mySlotList.Length; ++i)
		{
			if (i != newSlot)
				newSlots.mySlotList[i] = mySlotList[i];
			else
				newSlots.mySlotList[i] = new SlotItem(newEquip);
		}
		
		newSlots.refreshModifier();
		return newSlots;
	}

	public void setLiving(Living myliving)
	{
		myLiving = myliving;
	}

	/****** <EQUIPMENT ******/

	public void refreshModifier()
	{
		// Clears and re-applies the modifiers of each equipped item, then sends one update after
		// all are applied.
		myModifierGroup.Clear(false);

		foreach (SlotItem si in mySlotList)
			if (si != null)
				((ItemEquipment) si.Item).applyToModifierGroup(myModifierGroup);

		myModifierGroup.sendUpdate();
	}

	public bool hasEquipped(EEquipmentSlot slot)
	{
		return mySlotList[(int)slot] != null;
	}

	public bool hasEquippedOffhand(EOffhandType offhandType)
	{
		if (!hasEquipped(EEquipmentSlot.OffHand))
			return false;
		else
			return ((ItemOffhand) mySlotList[(int)EEquipmentSlot.OffHand].Item).OffhandType == offhandType;
	}

	/// <summary>
	/// Checks if the specified equipment is equipped.
	/// </summary>
	/// <returns><c>true</c>, if the equipment is equipped, <c>false</c> otherwise.</returns>
	/// <param name="equip">Equip.</param>
	public bool hasEquipped(ItemEquipment equip)
	{
		int slotIndex = (int)equip.Slot;
		// Ring items are checked at their own slot index and the next one, since a ring can sit in
		// either ring entry.
		if (equip.Slot == EEquipmentSlot.Ring || equip.Slot == EEquipmentSlot.Ring2)
			return (mySlotList[slotIndex] != null && mySlotList[slotIndex].Item == equip) || (mySlotList[slotIndex+1] != null && mySlotList[slotIndex+1].Item == equip);
		else // slotIndex should never over exceed the enum
			return (mySlotList[slotIndex] != null && mySlotList[slotIndex].Item == equip);
	}

	/// <summary>
	/// A weapon is judged only by its weapon type, an off-hand only by its off-hand type, and other
	/// equipment by its class; the null and level check comes first for all.
	/// </summary>
	public bool canEquip(ItemEquipment equip)
	{
		bool basic = (equip != null && hasCorrectLevelFor(equip));
		if (!basic)
			return false;

		ItemWeapon weapon = equip as ItemWeapon;
		if (weapon != null)
			return canEquipWeaponType(weapon.WeaponType);

		ItemOffhand offhand = equip as ItemOffhand;
		if (offhand != null)
			return canEquipOffhandType(offhand.OffhandType);

		return canEquipEquipmentType(equip.EquipmentClass);
	}

	public bool hasCorrectLevelFor(ItemEquipment equip)
	{
		if (equip == null)
			return false;

		// Without an attached Living there is no level to compare, so any item passes.
		if (myLiving == null)
			return true;

		return equip.LevelRequirement <= myLiving.LevelStat.BaseValue;
	}

	/// <summary>
	/// Determines whether this container can equip the given equipment class.
	/// It automatically checks the entity held by this container, or returns true if none is found.
	/// </summary>
	/// <param name="equipmentClass">Equipment class.</param>
	public bool canEquipEquipmentType(EEquipmentClass equipmentClass)
	{
		if (myLiving == null)
			return true;

		Player player = myLiving as Player;
		if (player == null)
			return true;

		return equipmentClass == EEquipmentClass.None || equipmentClass == player.EquipmentClass;
	}

	/// <summary>
	/// True without a Living, for non-player Livings and for EWeaponType.None; otherwise the player
	/// decides.
	/// </summary>
	public bool canEquipWeaponType(EWeaponType weaponType)
	{
		if (myLiving == null)
			return true;

		Player player = myLiving as Player;
		if (player == null)
			return true;

		return weaponType == EWeaponType.None || player.CanEquipWeapon(weaponType);
	}

	public bool canEquipOffhandType(EOffhandType offhandType)
	{
		if (myLiving == null)
			return true;

		Player player = myLiving as Player;
		if (player == null)
			return true;

		return offhandType == EOffhandType.None || player.CanEquipOffhand(offhandType);
	}

	/// <summary>
	/// Either ring entry being free counts as space for any ring.
	/// </summary>
	public bool hasSpace(EEquipmentSlot slot)
	{
		if (slot == EEquipmentSlot.Ring || slot == EEquipmentSlot.Ring2)
			return !hasEquipped(EEquipmentSlot.Ring) || !hasEquipped(EEquipmentSlot.Ring2);
		else
			return !hasEquipped(slot);
	}

	public bool addEquipment(ItemEquipment equipment)
	{
		return addEquipment(equipment, false);
	}

	/// <summary>
	/// A null item counts as success with nothing changed. With silent set, the modifiers are not
	/// rebuilt and no change event is sent, so the modifier group stays stale until refreshModifier
	/// runs.
	/// </summary>
	internal bool addEquipment(ItemEquipment equipment, bool silent)
	{
		if (equipment == null)
			return true;

		if (!hasSpace(equipment.Slot) || !canEquip(equipment))
			return false;

		equipment.OnValuesChanged += OnItemChanged;
		
		int pos = (int)equipment.Slot;
		// A ring goes to the Ring entry, or to the next one when Ring is taken; hasSpace has
		// already required Ring or Ring2 to be free.
		if (equipment.Slot == EEquipmentSlot.Ring && mySlotList[pos] != null)
			pos++;
		
		mySlotList[pos] = new SlotItem(equipment);
		if (!silent)
		{
			refreshModifier();
			// The event carries the slot index actually used.
			sendChangeEvent(pos);
		}

		return true;
	}

	public ItemEquipment getEquipment(EEquipmentSlot slot)
	{
		if (mySlotList[(int)slot] == null)
			return null;

		return mySlotList[(int)slot].Item as ItemEquipment;
	}

	public bool remEquipment(EEquipmentSlot slot)
	{
		return remEquipment(slot, false);
	}
	
	/// <summary>
	/// An empty slot counts as success. Unsubscribing first keeps the removed item's later changes
	/// from rebuilding this container's modifiers.
	/// </summary>
	internal bool remEquipment(EEquipmentSlot slot, bool silent)
	{
		if (mySlotList[(int)slot] == null)
			return true;

		ItemEquipment equip = mySlotList[(int)slot].Item as ItemEquipment;
		equip.OnValuesChanged -= OnItemChanged;
		mySlotList[(int)slot] = null;
		if (!silent)
		{
			refreshModifier();
			sendChangeEvent((int)slot);
		}

		return true;
	}

	/// <summary>
	/// Gets the items used to display the entity (like 3d meshes)
	/// </summary>
	public VisualEquipmentToken getVisualGroup()
	{
		VisualEquipmentToken vequip = new VisualEquipmentToken();

		for (int i = 0; i < mySlotList.Length; ++i)
		{
			SlotItem itemSlot = mySlotList[i];
			if (itemSlot == null)
				continue;

			// Find our categories
			EEquipmentClass equipClass = EEquipmentClass.None;
			EWeaponType weaponType = EWeaponType.None;
			EOffhandType offhandType = EOffhandType.None;
			
			ItemEquipment equip = itemSlot.Item as ItemEquipment;
			if (equip != null)
			{
				equipClass = equip.EquipmentClass;

				ItemWeapon wp = equip as ItemWeapon;
				if (wp != null)
					weaponType = wp.WeaponType;

				ItemOffhand oh = equip as ItemOffhand;
				if (oh != null)
					offhandType = oh.OffhandType;
			}

			// Check if overrideid exists and is not "NONE"; Uses override id or uses item id
			String styleid = itemSlot.ID;
			if (!String.IsNullOrEmpty(m_overrideStyleIDs[i]))
				styleid = m_overrideStyleIDs[i] == "NONE" ? null : m_overrideStyleIDs[i];

			// If a style id exists, apply.
			if (!string.IsNullOrEmpty(styleid))
			{
				// Keyed by the SlotItem's own SlotID; slots whose style resolves to null or empty
				// are left unset.
				vequip.setData((EEquipmentSlot) itemSlot.SlotID, new VisualEquipmentData(styleid, equipClass, weaponType, offhandType));
			}
		}

		return vequip;
	}

	/// <summary>
	/// A null and an empty override both come back as the empty string.
	/// </summary>
	public string getStyleID(EEquipmentSlot slotID)
	{
		if (String.IsNullOrEmpty(m_overrideStyleIDs[(int)slotID]))
			return String.Empty;

        return m_overrideStyleIDs[(int)slotID];
	}

	/// <summary>
	/// Stores any string, including null or NONE, raises the change event for that slot, and always
	/// returns true.
	/// </summary>
	public bool setStyleID(int slotID, string id)
	{
		m_overrideStyleIDs[slotID] = id;
		sendChangeEvent(slotID);
		return true;
	}

	/// <summary>
	/// Handler attached to each equipped item's OnValuesChanged.
	/// </summary>
	private void OnItemChanged(object sender, EventArgs args)
	{
		refreshModifier();
	}

	/****** <EQUIPMENT/DURABILITY ******/

	public void checkDurabilityReduceWeapon()
	{
		if (!CGlobals.PLAYER_DURABILITY_SYSTEM)
			return;

		// Each combat interaction has 2 percent chance of damaging the equipment.
		float rand = UnityEngine.Random.value;
		if (rand >= .02f)
			return;

		// Only the main hand loses one point; changeDurabilityAt ignores an empty slot.
		changeDurabilityAt(EEquipmentSlot.MainHand, -1);
	}

	public void checkDurabilityReduceEquipment(float modifier)
	{
		if (!CGlobals.PLAYER_DURABILITY_SYSTEM)
			return;

		// Each interaction has a 10 percent chance (scaled by the modifier) of damaging an equipment
		float rand = UnityEngine.Random.value;
		if (rand >= .1f * modifier)
			return;

		// Weights per slot; only equipped slots take part, and their weights are normalised by
		// chancePower.
		EEquipmentSlot[] slots = new EEquipmentSlot[] { EEquipmentSlot.Chest, EEquipmentSlot.Head, EEquipmentSlot.OffHand, EEquipmentSlot.Hand, EEquipmentSlot.Belt, EEquipmentSlot.Feet };
		float[] chances = new float[] { .3f, .2f, .2f, .1f, .1f, .1f };
		bool[] hasEquipped = new bool[slots.Length];
		for (int i = 0; i < slots.Length; ++i)
			hasEquipped[i] = this.hasEquipped(slots[i]);

		// Determine chance power
		float chancePower = 0;
		for (int i = 0; i < slots.Length; ++i)
			if (hasEquipped[i])
				chancePower += chances[i];
		// With none of these slots equipped nothing is damaged.
		if (chancePower == 0)
			return;

		// Find the equipment
		rand = UnityEngine.Random.value;
		// Walks the equipped slots, subtracting each normalised share until rand falls inside one.
		// E.g. only Chest (.3) and Head (.2) equipped gives chancePower .5 and shares .6 and .4;
		// rand .7 passes Chest, drops to .1 and picks Head.
		for (int i = 0; i < slots.Length; ++i)
		{
			if (hasEquipped[i] && rand <= chances[i] / chancePower)
			{
				changeDurabilityAt(slots[i], -1);
				return;
			}

			if (hasEquipped[i])
				rand -= chances[i] / chancePower;
		}
	}

	public void checkDurabilityReduceOffhand()
	{
		if (!CGlobals.PLAYER_DURABILITY_SYSTEM)
			return;

		// Each combat interaction has 4 percent chance of damaging the offhand.
		float rand = UnityEngine.Random.value;
		if (rand > .04f)
			return;

		changeDurabilityAt(EEquipmentSlot.OffHand, -1);
	}

	/// <summary>
	/// Takes a fraction of each item's maximum, rounded up, from each durability slot. E.g. max 55
	/// at 0.1 gives 5.5, so 6 points; changeDurabilityAt floors the result at 0.
	/// </summary>
	public void reduceDurability(float percentage)
	{
		if (!CGlobals.PLAYER_DURABILITY_SYSTEM)
			return;

		EEquipmentSlot[] slots = getSlotsWithDurability();
		foreach (EEquipmentSlot slot in slots)
		{
			ItemEquipment equip = getEquipment(slot);
			// Items with a zero maximum have no durability to change.
			if (equip == null || equip.MaxDurability == 0)
				continue;

			this.changeDurabilityAt(equip, -Mathf.CeilToInt(equip.MaxDurability * percentage));
		}
	}

	/// <summary>
	/// Same scan as the overload below, but only items of the given rarity count.
	/// </summary>
	public bool hasDamagedEquipment(EItemRarity rarity)
	{
		EEquipmentSlot[] slots = getSlotsWithDurability();
		foreach (EEquipmentSlot slot in slots)
		{
			ItemEquipment equip = getEquipment(slot);
			if (equip == null || equip.MaxDurability == 0 || equip.Rarity != rarity)
				continue;
			
			if (equip.Durability < equip.MaxDurability)
				return true;
		}

		return false;
	}

	public bool hasDamagedEquipment()
	{
		EEquipmentSlot[] slots = getSlotsWithDurability();
		foreach (EEquipmentSlot slot in slots)
		{
			ItemEquipment equip = getEquipment(slot);
			if (equip == null || equip.MaxDurability == 0)
				continue;
			
			if (equip.Durability < equip.MaxDurability)
				return true;
		}
		
		return false;
	}

	public void repairEquipmentFull()
	{
		foreach (EEquipmentSlot slot in getSlotsWithDurability())
			setMaxDurabilityAt(slot);
	}

	public void repairEquipment(uint amount)
	{
		repairEquipment(amount, null);
	}

	/// <summary>
	/// A null rarity list allows every rarity. If amount covers all missing points, qualifying
	/// items are set to full; otherwise points go out one at a time to a random item weighted by
	/// its remaining missing points, and the per-slot totals are applied at the end.
	/// </summary>
	public void repairEquipment(uint amount, List<EItemRarity> rarities)
	{
		// First, gather up resources
		int totalDurabilityRepairPoints = 0;
		Dictionary<EEquipmentSlot, int> durabilities = new Dictionary<EEquipmentSlot, int>();
		EEquipmentSlot[] slots = getSlotsWithDurability();
		foreach (EEquipmentSlot slot in slots)
		{
			ItemEquipment equip = getEquipment(slot);
			if (equip == null || equip.MaxDurability == 0 || equip.Durability >= equip.MaxDurability || (rarities != null && !rarities.Contains(equip.Rarity)))
				continue;

			// Only items below their maximum and of an allowed rarity are entered, with their
			// missing points.
			durabilities.Add(slot, equip.MaxDurability - equip.Durability);
			totalDurabilityRepairPoints += equip.MaxDurability - equip.Durability;
		}

		// Check if there's too much
		if (amount >= totalDurabilityRepairPoints)
		{
			// simple
			foreach (EEquipmentSlot equip in durabilities.Keys)
				setMaxDurabilityAt(equip);

			return;
		}

		// No, calculate evenly
		Dictionary<EEquipmentSlot, int> durabilityAdditions = new Dictionary<EEquipmentSlot, int>();
		while (amount > 0)
		{
			amount--;

			// Picks a point in the remaining total and walks the slots until it falls inside one.
			// E.g. Chest missing 3 and Head missing 1, total 4: a point below 3 lands on Chest,
			// from 3 to 4 on Head.
			float point = UnityEngine.Random.value * totalDurabilityRepairPoints;
			foreach (var pair in durabilities)
			{
				point -= pair.Value;
				if (point < 0)
				{
					if (durabilityAdditions.ContainsKey(pair.Key))
						durabilityAdditions[pair.Key]++;
					else
						durabilityAdditions[pair.Key] = 1;

					// Both totals shrink, so a slot gets no more than it is missing; a slot at
					// zero is dropped from the draw.
					totalDurabilityRepairPoints--;
					durabilities[pair.Key]--;
					
					if (durabilities[pair.Key] == 0)
						durabilities.Remove(pair.Key);
					
					// Leaves the foreach right after changing the dictionary, so its enumeration
					// is not continued.
					break;
				}
			}
		}

		foreach(var pair in durabilityAdditions)
			changeDurabilityAt(pair.Key, pair.Value);
	}

	private void setMaxDurabilityAt(EEquipmentSlot slot)
	{
		ItemEquipment equip = getEquipment(slot);
		if (equip == null)
			return;
		// Adds exactly the missing points, so the item ends at its maximum.
		changeDurabilityAt(equip, equip.MaxDurability - equip.Durability);
	}

	public void changeDurabilityAt(EEquipmentSlot slot, int amount)
	{
		ItemEquipment equip = getEquipment(slot);
		changeDurabilityAt(equip, amount);
	}

	/// <summary>
	/// Does nothing when the durability system is off, amount is zero or the slot is empty. The
	/// result is floored at 0 but not capped at the maximum; the repair paths add at most the
	/// missing points.
	/// </summary>
	private void changeDurabilityAt(ItemEquipment equip, int amount)
	{
		if (!CGlobals.PLAYER_DURABILITY_SYSTEM || amount == 0)
			return;

		if (equip != null)
		{
			equip.Durability = (ushort) Mathf.Max(0, equip.Durability + amount);
			if (OnDurabilityChanged != null)
				OnDurabilityChanged(this, new InventoryChangedEventArgs((int)equip.Slot));
		}
	}

	/// <summary>
	/// Returns a new array on each call: seven slots, not including the rings.
	/// </summary>
	public EEquipmentSlot[] getSlotsWithDurability()
	{
		return new EEquipmentSlot[]{ EEquipmentSlot.MainHand, EEquipmentSlot.OffHand,
				EEquipmentSlot.Chest, EEquipmentSlot.Head, EEquipmentSlot.Hand,
				EEquipmentSlot.Belt, EEquipmentSlot.Feet	
		};
	}

	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);
		// Written as version 1, the layout the stream constructor reads: a presence flag per slot,
		// then the item and its style ID, with a null style saved as empty.
		CUtils.WriteToStream(ms, (byte)1);
			for (int i = 0; i < mySlotList.Length; ++i)
			{
				bool slotPresent = mySlotList[i] != null;
				CUtils.WriteToStream(ms, slotPresent);
				if (slotPresent)
				{
					mySlotList[i].Serialize(ms);
					CUtils.WriteToStream(ms,
					                     !String.IsNullOrEmpty(m_overrideStyleIDs[i]) ? m_overrideStyleIDs[i] : String.Empty);
				}
			}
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
