/*
 * A friendly, interactive mob whose behaviour comes from an NPC type object created by name
 * through a factory. InitNPC must run before the other NPC methods, because they all go through
 * that type object. A crafting-table NPC gets a trigger sphere on its own layer. The NPC's name
 * and type data can be written to a stream and read back in the same order. A dirty flag records
 * changes that are not yet saved.
 */
using System;
using UnityEngine;
using System.IO;

public class NPC : Mob, ICraftingTable
{
	private ENPCBehaviour m_NPCBehaviour;

	protected NPCBaseType myNPCType;

	private bool m_isDirty = false;

	/// <summary>
	/// A dead NPC reports no crafting table and ignores writes.
	/// </summary>
	public ECraftingTable meIsCraftingTable
	{
		get
		{
			if (this.IsDead)
			{
				return ECraftingTable.None;
			}

			return (ECraftingTable)this.myMultiplayerComponent.state.CraftingTable;
		}
		set
		{
			if (this.IsDead)
			{
				return;
			}

			this.myMultiplayerComponent.state.CraftingTable = (Int32)value;
		}
	}

	public ENPCBehaviour NPCBehaviour { get { return m_NPCBehaviour; } }


	public bool IsDirty { get { return m_isDirty; } }
	public void markAsDirty()
	{
		this.m_isDirty = true;
	}

	public void SetNPCBehaviour(ENPCBehaviour behaviour)
	{
		m_NPCBehaviour = behaviour;
	}

	protected override void EntityAwake()
	{
		base.EntityAwake();

		this.addEntityTag(CGlobals.ENTITYTAG_NPC);
	}

	public override void Init(BaseStatCollection stats, ItemEquipmentContainer equipment)
	{
		base.Init(stats, equipment);

		// Set after base Init so this faction value is the one left in place.
		this.FactionID = 1;
	}

	protected override void DoInteraction(WorldEntity entity)
	{
		Player player = entity as Player;
		if (player != null)
		{
			// Only a successful interaction makes the brain face the player and pauses its
			// thinking for 10.
			if (this.myNPCType.Interact(player))
			{
				this.myBrain.lookAt(entity.Position);
				this.myBrain.PauseThinkingFor(10f);
			}
		}
	}

    protected override int getIconForStage()
    {
        // NPCs never show stage sprites around their name.
        return -1;
	}

	public void InitNPC(string npcType)
	{
		this.myNPCType = BaseFactory<NPCTypeFactory, NPCBaseType>.Instance.createObject(npcType);
		this.myNPCType.Init(this);

		this.meIsCraftingTable = myNPCType.meIsCraftingTable;

		if (this.meIsCraftingTable != ECraftingTable.None)
		{
			GameObject ctia = new GameObject("CraftingTableIndicator");
			ctia.layer = LayerMask.NameToLayer("CraftingTable");
			ctia.transform.SetParent(this.transform);
			ctia.transform.localPosition = Vector3.zero;
			SphereCollider collider = ctia.AddComponent<SphereCollider>();
			collider.isTrigger = true;
			// The trigger sphere has a radius of 4 and sits one unit above the NPC's origin.
			collider.center = new Vector3(0f, 1f, 0f);
			collider.radius = 4f;
		}

		this.updateInteractable();
	}

	public void GenerateData()
	{
		this.myNPCType.GenerateNew();

		this.updateInteractable();

		m_isDirty = true;
	}

	public void SerializeNPC(MemoryStream ms)
	{
		// Writes the name first, then the type data; DeserializeNPC reads them back in that same
		// order.
		ms.WriteToStream(this.myMultiplayerComponent.state.Name);

		myNPCType.Serialize(ms);
		// Saving clears the flag that GenerateData and markAsDirty set.
		this.m_isDirty = false;
	}

	public void DeserializeNPC(MemoryStream ms)
	{
		this.setName(ms.ReadFromStreamString());

		myNPCType.Deserialize(ms);

		this.updateInteractable();
	}

	public void setTextLines(string lines)
	{
		myNPCType.setTextLines(lines);
		this.updateInteractable();
	}

	public void setTextRepeating(bool b)
	{
		myNPCType.setTextRepeating(b);
	}

	private void updateInteractable()
    {
		this.setInteractable(myNPCType.CanBeInteractedWith);
	}
}
