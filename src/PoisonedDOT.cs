/*
 * Magical damage-over-time debuff that reuses the Burning hit number type, the burn tick effect
 * and the Burning text key; all damage logic lives in DOTDebuff.
 */
using UnityEngine;

[FactoryObject("Poisoned", 8)]
public class PoisonedDOT : DOTDebuff
{
	public PoisonedDOT(string name, int id) : base(name, id) { }


	protected override EDamageType DOTDamageType
	{
		get
		{
			return EDamageType.Magical;
		}
	}
	protected override CUtils.EHitNumberType DOTHitType
	{
		get
		{
			return CUtils.EHitNumberType.Burning;
		}
	}
	protected override string DamageEffect
	{
		get
		{
			return "Magic/BurnTick";
		}
	}

	protected override string BuffLngID
	{
		get
		{
			return "Burning";
		}
	}

}
