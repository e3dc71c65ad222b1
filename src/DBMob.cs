/*
 * Holds one mob type's tuning values and turns them into per-instance stats for a given stage,
 * level and difficulty, raised when more players are present. Equipment and drop tables are kept
 * as serialized byte streams and rebuilt into containers only on request. Serialize and the
 * MemoryStream constructor use the same fixed field order, ending with each container as a
 * length-prefixed block, so the two must change together.
 */
using System.IO;
using Bolt;
using UnityEngine;

public class DBMob : ISerializable {
	public string ID;
	public string LngID;
	public string Brain;
	public PrefabId PrefabId;
	public float AggroRange = 7.0f;
	public float AggroChance;
	public float DamageModifier = 1.0f;
	public float DamageWeaponDPSModifier = 1.0f;
	public float DefensePhysicalFactor;
	public float DefenseMagicalFactor;
	public float BlockValue;
	public float LifeRegBonus;
	public float AttackspeedValue = 1.0f;
	public float CritChance = 2.0f;
	public float CritDamageBonus;
	public float EvadeValue = 1.0f;
	public float ParryValue = 1.0f;
	public float LifeModifier = 1.0f;
	public float XPModifier = 1.0f;
	public float MoneyFactorModifier = 1.0f;
	public float MoneyChanceModifier = 0.5f;
	public float MovespeedModifier = 1.0f;
	public bool ChangeSizeByStage = true;
	public float SizeModifier = 1.0f;
	public Color Color = Color.white;
	/// <summary>
	/// Serialized equipment bytes. GetEquipment rewinds this stream and deserializes a fresh
	/// container from it on every call.
	/// </summary>
	public MemoryStream EquipmentContainer;
	public MemoryStream DropContainer;

	public DBMob(string id, string lngid, string brain, PrefabId prefabId) {
		ID = id;
		LngID = lngid;
		Brain = brain;
		PrefabId = prefabId;
		EquipmentContainer = new MemoryStream();
		DropContainer = new MemoryStream();
	}

	
	/// <summary>
	/// Fields must be read in exactly the order Serialize writes them. The int before each
	/// container says how many bytes to copy, so the drop block begins right after the equipment
	/// block.
	/// </summary>
	public DBMob(MemoryStream ms) {
		ID = CUtils.ReadFromStreamString(ms);
		LngID = CUtils.ReadFromStreamString(ms);
		Brain = CUtils.ReadFromStreamString(ms);
		PrefabId.Value = CUtils.ReadFromStreamInt(ms);
		LifeModifier = CUtils.ReadFromStreamFloat(ms);
		DamageModifier = CUtils.ReadFromStreamFloat(ms);
		DamageWeaponDPSModifier = CUtils.ReadFromStreamFloat(ms);
		DefensePhysicalFactor = CUtils.ReadFromStreamFloat(ms);
		DefenseMagicalFactor = CUtils.ReadFromStreamFloat(ms);
		LifeRegBonus = CUtils.ReadFromStreamFloat(ms);
		EvadeValue = CUtils.ReadFromStreamFloat(ms);
		ParryValue = CUtils.ReadFromStreamFloat(ms);
		BlockValue = CUtils.ReadFromStreamFloat(ms);
		AttackspeedValue = CUtils.ReadFromStreamFloat(ms);
		MovespeedModifier = CUtils.ReadFromStreamFloat(ms);
		CritChance = CUtils.ReadFromStreamFloat(ms);
		CritDamageBonus = CUtils.ReadFromStreamFloat(ms);
		ChangeSizeByStage = CUtils.ReadFromStreamBool(ms);
		SizeModifier = CUtils.ReadFromStreamFloat(ms);
		Color = CUtils.ReadFromStreamColor(ms, false);
		XPModifier = CUtils.ReadFromStreamFloat(ms);
		MoneyFactorModifier = CUtils.ReadFromStreamFloat(ms);
		MoneyChanceModifier = CUtils.ReadFromStreamFloat(ms);
		AggroRange = CUtils.ReadFromStreamFloat(ms);
		AggroChance = CUtils.ReadFromStreamFloat(ms);
		EquipmentContainer = new MemoryStream();
		int size = CUtils.ReadFromStreamInt(ms);
		CUtils.CopyStream(ms, EquipmentContainer, new byte[4096], size);
		DropContainer = new MemoryStream();
		size = CUtils.ReadFromStreamInt(ms);
		CUtils.CopyStream(ms, DropContainer, new byte[4096], size);
	}

	/// <summary>
	/// Replaces the stream instead of appending to it, so earlier equipment data is discarded.
	/// </summary>
	public void SetEquipment(ItemEquipmentContainer container) {
		EquipmentContainer = new MemoryStream();
		container.Serialize(EquipmentContainer);
	}

	public void SetDropContainer(ItemDropContainer container) {
		// A null container leaves the previous drop data untouched.
		if (container == null) {
			return;
		}
		DropContainer = new MemoryStream();
		container.Serialize(DropContainer);
	}

	public ItemDropContainer GetDropContainer() {
		// A missing or empty stream yields an empty container instead of deserializing zero bytes.
		if (DropContainer == null || DropContainer.Length == 0) {
			return new ItemDropContainer();
		}
		DropContainer.Position = 0;
		return new ItemDropContainer(DropContainer);
	}

	/// <summary>
	/// The stage (Normal 1, Veteran 7, Elite or Legendary 35) scales only the level term, before
	/// the flat MOBDB_XP_REWARD_ADD is added. The sum is then multiplied by XPModifier, by the
	/// player modifier at 0.1 per extra player and by 1 + half the difficulty, and finally
	/// truncated to uint.
	/// </summary>
	public uint GetXPAmount(EMobStage stage, ushort level, float difficulty) {
		uint stageFactor = 1;
		switch (stage) {
			case EMobStage.Veteran:
				stageFactor = 7;
				break;
			case EMobStage.Elite:
			case EMobStage.Legendary:
				stageFactor = 35;
				break;
		}
		return (uint)(((CGlobals.MOBDB_XP_REWARD_FACTOR * level) * stageFactor + CGlobals.MOBDB_XP_REWARD_ADD) * XPModifier * getPlayerModifier(0.1f) * (1 + 0.5f * difficulty));
	}

	public float GetLife(EMobStage stage, ushort level, float difficulty) {
		float stageFactor = 1f;
		switch (stage) {
			case EMobStage.Veteran:
				stageFactor = 2.5f;
				break;
			case EMobStage.Elite:
			case EMobStage.Legendary:
				stageFactor = 8;
				break;
		}
		// Level enters twice, as stageFactor * level and again as (level + 1) inside the base
		// term, so life grows roughly with the square of the level.
		return Mathf.Round(stageFactor * level * LifeModifier * (CGlobals.MOBDB_LIFE_BASE + CGlobals.MOBDB_LIFE_FACTOR * (level + 1) * getPlayerModifier(1) * (1 + 0.2f * difficulty)));
	}

	public float GetLifeReg(EMobStage stage, ushort level) {
		// A bonus of -10 or lower gives no regeneration. Otherwise, for example, a Veteran at
		// level 4 with a bonus of 2 gives 3 * 4 * 12 = 144.
		if (LifeRegBonus <= -10.0f) {
			return 0.0f;
		}
		float stageFactor = 1.0f;
		switch (stage) {
			case EMobStage.Veteran:
				stageFactor = 3.0f;
				break;
			case EMobStage.Elite:
			case EMobStage.Legendary:
				stageFactor = 5;
				break;
		}
		return (stageFactor * level * (10 + LifeRegBonus));
	}

	public float GetDefensePhysical(EMobStage stage, ushort level) {
		// With factor f the result is -K * level * f / (f - 1). For f between 0 and 1 this is
		// positive: f = 0.5 gives K * level, and f = 0 gives 0.
		return Mathf.Round((-CGlobals.STAT_DEFENSE_PHYSICAL_FACTOR * level * DefensePhysicalFactor) / (DefensePhysicalFactor - 1));
	}

	public float GetDefenseMagical(EMobStage stage, ushort level) {
		return Mathf.Round((-CGlobals.STAT_DEFENSE_MAGICAL_FACTOR * level * DefenseMagicalFactor) / (DefenseMagicalFactor - 1));
	}

	public float GetAttackSpeed() {
		return 100.0f * AttackspeedValue;
	}

	public float GetAggroChance() {
		return AggroChance;
	}
	public float GetDamage(EMobStage stage, ushort level, float difficulty) {
		float stageFactor = 1.0f;
		switch (stage) {
			case EMobStage.Veteran:
				stageFactor = 1.25f;
				break;
			case EMobStage.Elite:
			case EMobStage.Legendary:
				stageFactor = 1.5f;
				break;
		}
		// Example: Elite, level 10, one player, difficulty 0 and a modifier of 1 gives 3 * 1.5 *
		// 10 = 45.
		return (3.0f * stageFactor) * level * DamageModifier * getPlayerModifier(0.5f) * (1 + 0.2f * difficulty);
	}
	public ItemEquipmentContainer GetEquipment(EMobStage stage, ushort level, float difficulty) {
		// Rewind so deserialization starts at the first byte. The container is rebuilt each call,
		// so the weapon damage set below only affects the returned copy.
		EquipmentContainer.Position = 0;
		ItemEquipmentContainer container = new ItemEquipmentContainer(EquipmentContainer);
		ItemWeapon myWeapon = container.getEquipment(EEquipmentSlot.MainHand) as ItemWeapon;
		if (myWeapon != null) {
			// Damage spreads ±20% around the base. At level 10 with one player, difficulty 0 and a
			// modifier of 1, the base is 18, giving a range of 14.4 to 21.6.
			float baseDamage = (1.0f + level * 1.7F) * DamageWeaponDPSModifier * getPlayerModifier(0.5f) * (1 + 0.2f * difficulty);
			myWeapon.MinDamage = (0.8F * baseDamage);
			myWeapon.MaxDamage = (1.2F * baseDamage);
		}
		return container;
	}

	public float GetSize(EMobStage stage, ushort level) {
		// With stage scaling off, SizeModifier is ignored as well and the size is always 1.
		if (!ChangeSizeByStage) {
			return 1f;
		}
		// The default branch covers Elite, Legendary and any other stage.
		switch (stage) {
			case EMobStage.Normal:
				return 1f * SizeModifier;
			case EMobStage.Veteran:
				return 1.25f * SizeModifier;
			default:
				return 1.5f * SizeModifier;
		}
	}

	public float GetMoneyFactor(EMobStage stage) {
		switch (stage) {
			case EMobStage.Normal:
				return MoneyFactorModifier;
			case EMobStage.Veteran:
				return 1.25f * MoneyFactorModifier;
			default:
				return 2.0f * MoneyFactorModifier;
		}
	}

	/// <summary>
	/// Fewer than 2 players give 1. For 2 or 3 players the result is 1 + scale * (count - 1), and
	/// it is capped at 1 + 3 * scale from 4 players on; for example, scale 0.5 with 3 players gives
	/// 2.
	/// </summary>
	private float getPlayerModifier(float scale) {
		if (EntityManager.Instance.CountPlayers < 2) {
			return 1f;
		} 
		if (EntityManager.Instance.CountPlayers >= 4) {
			return (1 + (scale * 3));
		}
		return (1 + (scale * (EntityManager.Instance.CountPlayers - 1)));
	}

	/// <summary>
	/// The write order here is the byte layout that the MemoryStream constructor reads back.
	/// </summary>
	public void Serialize(MemoryStream ms) {
		CUtils.WriteToStream(ms, ID);
		CUtils.WriteToStream(ms, LngID);
		CUtils.WriteToStream(ms, Brain);
		CUtils.WriteToStream(ms, PrefabId.Value);
		CUtils.WriteToStream(ms, LifeModifier);
		CUtils.WriteToStream(ms, DamageModifier);
		CUtils.WriteToStream(ms, DamageWeaponDPSModifier);
		CUtils.WriteToStream(ms, DefensePhysicalFactor);
		CUtils.WriteToStream(ms, DefenseMagicalFactor);
		CUtils.WriteToStream(ms, LifeRegBonus);
		CUtils.WriteToStream(ms, EvadeValue);
		CUtils.WriteToStream(ms, ParryValue);
		CUtils.WriteToStream(ms, BlockValue);
		CUtils.WriteToStream(ms, AttackspeedValue);
		CUtils.WriteToStream(ms, MovespeedModifier);
		CUtils.WriteToStream(ms, CritChance);
		CUtils.WriteToStream(ms, CritDamageBonus);
		CUtils.WriteToStream(ms, ChangeSizeByStage);
		CUtils.WriteToStream(ms, SizeModifier);
		CUtils.WriteToStream(ms, Color, false);
		CUtils.WriteToStream(ms, XPModifier);
		CUtils.WriteToStream(ms, MoneyFactorModifier);
		CUtils.WriteToStream(ms, MoneyChanceModifier);
		CUtils.WriteToStream(ms, AggroRange);
		CUtils.WriteToStream(ms, AggroChance);
		EquipmentContainer.Position = 0;
		// Both containers are rewound so that they are copied whole. Their length prefixes let the
		// reader copy exactly that many bytes.
		CUtils.WriteToStream(ms, (int)EquipmentContainer.Length);
		CUtils.CopyStream(EquipmentContainer, ms, new byte[4096]);
		DropContainer.Position = 0;
		CUtils.WriteToStream(ms, (int)DropContainer.Length);
		CUtils.CopyStream(DropContainer, ms, new byte[4096]);
	}

}
