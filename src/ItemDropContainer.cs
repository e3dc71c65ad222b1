/*
 * Holds a list of drop generators and, on request, runs each one for a dropper and player, joining
 * their results in list order. Generators are saved as their type name followed by their own
 * serialized data, and loading rebuilds each one from that name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public class ItemDropContainer : ItemContainer
{
	protected List<DGBase> myGeneratorList;

	public ItemDropContainer()
	{
		myGeneratorList = new List<DGBase>();
	}

	public ItemDropContainer(MemoryStream ms) : base(ms)
	{
		byte versioning = CUtils.ReadFromStreamByte(ms);
		if (versioning == 0)
		{
			int generatorCount = CUtils.ReadFromStreamInt(ms);
			myGeneratorList = new List<DGBase>();
			for (int i = 0; i < generatorCount; ++i)
			{
				// The name must resolve to a concrete DGBase subtype, which is then built through
				// its constructor taking the same stream, so each generator reads its own data.
				Type generatorType = Type.GetType(CUtils.ReadFromStreamString(ms));
				if (generatorType == null || generatorType.IsAbstract || !typeof(DGBase).IsAssignableFrom(generatorType))
					throw new Exception("Illegal generator type");
				DGBase generator = (DGBase) Activator.CreateInstance(generatorType, new object[] { ms });
				myGeneratorList.Add(generator);
			}
		}
		else
		{
			throw new Exception("Illegal version");
		}
	}

	public int GeneratorCount
	{
		get { return myGeneratorList.Count; }
	}

	public void addDropGroup(DGBase generator)
	{
		myGeneratorList.Add(generator);
	}

	public List<CountedItem> generateDropsFor(IDropDropper dropper, Player player)
	{
		List<CountedItem> allDrops = new List<CountedItem>();
		// Drops from different generators are appended, not merged by item.
		foreach (DGBase generator in myGeneratorList)
			foreach (CountedItem drop in generator.generateDrops(dropper, player))
				allDrops.Add(drop);

		return allDrops;
	}

	public override void Serialize(MemoryStream ms)
	{
		base.Serialize(ms);
		CUtils.WriteToStream(ms, (byte)0);
			CUtils.WriteToStream(ms, myGeneratorList.Count);
			foreach (DGBase drop in myGeneratorList)
			{
				CUtils.WriteToStream(ms, drop.GetType().ToString());
				drop.Serialize(ms);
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
