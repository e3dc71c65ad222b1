/*
 * Keeps a list of item upgrades, with at most one per ID when added through addUpgrade. It saves
 * them as each upgrade's type name plus its own data, which the stream constructor reads back by
 * type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class ItemUpgradeContainer : ItemContainer
{
	protected List<ItemUpgrade> myUpgrades;

	public ItemUpgradeContainer()
	{
		myUpgrades = new List<ItemUpgrade>();
	}

	public ItemUpgradeContainer(MemoryStream ms) : base(ms)
	{
		byte versioning = CUtils.ReadFromStreamByte(ms);
		if (versioning == 0)
		{
			int upgradeCount = CUtils.ReadFromStreamInt(ms);
			myUpgrades = new List<ItemUpgrade>();
			for (int i = 0; i < upgradeCount; ++i)
			{
				// Rejects names that do not resolve to a concrete ItemUpgrade subtype before
				// building it from the stream.
				Type upgradeType = Type.GetType(CUtils.ReadFromStreamString(ms));
				if (upgradeType == null || upgradeType.IsAbstract || !typeof(ItemUpgrade).IsAssignableFrom(upgradeType))
					throw new Exception("Illegal upgrade type");
				ItemUpgrade upgrade = (ItemUpgrade) Activator.CreateInstance(upgradeType, new object[] { ms });
				myUpgrades.Add(upgrade);
			}
		}
		else
		{
			throw new Exception("Illegal version");
		}
	}

	public void addUpgrade(ItemUpgrade item)
	{
		if (item == null)
			return;
		// An existing upgrade with the same ID is replaced, and the new one goes to the end of the
		// list.
		if (hasUpgrade(item.ID))
			removeUpgrade(item.ID);
		myUpgrades.Add(item);
	}

	/// <summary>
	/// An empty array returns true.
	/// </summary>
	public bool hasUpgrades(string[] ids)
	{
		foreach (string id in ids)
			if (!hasUpgrade(id))
				return false;
		return true;
	}

	public bool hasUpgrade(string id)
	{
		foreach (ItemUpgrade upg in myUpgrades)
			if (upg.ID == id)
				return true;
		return false;
	}

	public void removeUpgrade(string id)
	{
		foreach (ItemUpgrade upg in myUpgrades)
			if (upg.ID == id)
			{
				// Returns right after Remove so the foreach does not continue over the changed
				// list.
				myUpgrades.Remove(upg);
				return;
			}
	}

	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);
		CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, myUpgrades.Count);
			foreach (ItemUpgrade upgrade in myUpgrades)
			{
				CUtils.WriteToStream(ms, upgrade.GetType().ToString());
				upgrade.Serialize(ms);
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
