/*
 * Bleeding and burning damage-over-time debuffs supply only their damage type, hit number type,
 * tick effect path and text key, while DOTDebuff does the work. OnInit reads the total damage and
 * then the tick interval from the parameter holder, and spreads the total over Duration as a
 * per-second rate. Each tick deals that rate times the tick interval, and when the buff is
 * destroyed a last call deals it for the remaining time. Damage is dealt only when the session is
 * not a client.
 */
using UnityEngine;

[FactoryObject("Bleeding", 3)]
public class BleedingDOT : DOTDebuff
{ 
	public BleedingDOT(string name, int id) : base(name, id) {}


	protected override EDamageType DOTDamageType
	{
		get
		{
			return EDamageType.Physical;
		}
	}
	protected override CUtils.EHitNumberType DOTHitType
	{
		get
		{
			return CUtils.EHitNumberType.Bleeding;
		}
	}
	protected override string DamageEffect
	{
		get
		{
			return "Magic/BleedingTick";
		}
	}

	protected override string BuffLngID
	{
		get
		{
			return "Bleeding";
		}
	}



}

[FactoryObject("Burning", 4)]
public class BurningDOT : DOTDebuff
{
	public BurningDOT(string name, int id) : base(name, id) { }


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



public abstract class DOTDebuff : BaseBuff
{
	#region initialValues

	float m_tickTime;
	float m_fullMultiplierDmg;
	float m_dmgPerSecond;

	#endregion

	protected abstract EDamageType DOTDamageType { get; }
	protected abstract CUtils.EHitNumberType DOTHitType { get; }
	protected abstract string DamageEffect { get; }
	protected abstract string BuffLngID { get; }

	public DOTDebuff(string name, int id) : base(name, id) { }

	protected override bool OnInit(SerializableDataHolder parameter)
	{
		if (!parameter.hasNextDFloat())
		{
			Debug.LogError("Tried to init buff on skill '" + (mySkill != null ? mySkill.ID : "unknown") + "'. Could not find DamageValue.");
			return false;
		}

		// First parameter: the total damage over the whole duration.
		m_fullMultiplierDmg = parameter.getNextDFloat().FinalValue;

		if (!parameter.hasNextDFloat())
		{
			Debug.LogError("Tried to init buff on skill '" + (mySkill != null ? mySkill.ID : "unknown") + "'. Could not find TickTime.");
			return false;
		}

		m_tickTime = parameter.getNextDFloat().FinalValue;

		if (m_tickTime <= 0)
		{
			Debug.LogError("Tried to init buff on skill '" + (mySkill != null ? mySkill.ID : "unknown") + "'. TickTime [" + m_tickTime + "] need to be bigger than zero.");
			return false;
		}

		SetTickTime(m_tickTime, false);

		// For example, 30 damage over a Duration of 10 gives 3 per second, and with a tick of 2
		// each tick deals 6. A non-positive rate makes init fail.
		m_dmgPerSecond = m_fullMultiplierDmg / Duration;
		return m_dmgPerSecond > 0;
	}

	protected override void OnTick()
	{
		doDamage(m_tickTime);
	}

	protected override void OnDestroyTick(float remTime)
	{
		// Deals the per-second rate for remTime, the time passed in at destruction; zero or less
		// deals nothing.
		doDamage(remTime);
	}

	private void doDamage(float time)
	{
		if (GameVars.Session.IsClient)
			return;

		if (time <= 0)
			return;


		 mySkill.Caster.addDamageToEntity(myLiving, m_dmgPerSecond * time, DOTDamageType, DOTHitType, null, mySkill, this);
		myLiving.CreateEffectOnMe(DamageEffect, EHeightPlace.Bottom, true);

	}

	public override string getSkillTooltipLine()
	{
		// Self-targeting skills use the Add<key>.DescSelf text and others use Add<key>.Desc, both
		// formatted with total damage, tick interval and duration.
		return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "Add" + BuffLngID + ".DescSelf" : "Add" + BuffLngID + ".Desc"), m_fullMultiplierDmg, m_tickTime, Duration);
	}

	public override string getTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills(BuffLngID + ".Desc"), m_tickTime);
	}

}
