/*
 * Restores a vital over the buff's duration. OnInit reads the vital type, the total amount and the
 * tick interval, and turns the total into a per-second rate over Duration. Each tick sends the
 * living a RecoverEvent for the rate times the tick interval, and at destruction one more for the
 * remaining time. Recovery runs only when the session is not a client.
 */
using UnityEngine;

[FactoryObject("RecoverOverTime", 5)]
public class RecoverOverTimeBuff : BaseBuff
{
	public RecoverOverTimeBuff(string name, int id) : base(name, id) { }
	#region initialValues

	EVitalType m_vitalType;
	float m_tickTime;
	float m_fullRecover;
	float m_recoverPerSecond;

	public override string IconID
	{
		get
		{
			// Depends on m_vitalType, so before OnInit it names the icon for the enum's default
			// value.
			return "BuffRecover_" + m_vitalType.ToString();
		}
	}

	#endregion

	protected override bool OnInit(SerializableDataHolder parameter)
	{
		// parameter 1: vital

		if (!parameter.hasNextDFloat())
		{
			Debug.LogError("Tried to init buff on skill '" + (mySkill != null? mySkill.ID : "unknown") + "'. Could not find VitalType.");
			return false;
		}

		// The vital type arrives as a float and is rounded to the nearest enum value; for example,
		// both 1.0 and 0.9 give 1.
		m_vitalType = (EVitalType)Mathf.RoundToInt(parameter.getNextDFloat().FinalValue);
		

		if (!parameter.hasNextDFloat())
		{
			Debug.LogError("Tried to init buff on skill '" + (mySkill != null ? mySkill.ID : "unknown") + "'. Could not find RecoverValue.");
			return false;
		}

		m_fullRecover = parameter.getNextDFloat().FinalValue;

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

		// For example, 50 over a Duration of 10 gives 5 per second, so a tick of 2 restores 10
		// each time.
		m_recoverPerSecond = m_fullRecover / Duration;
		return m_recoverPerSecond > 0;
	}

	protected override void OnTick()
	{
		doRecover(m_tickTime);
	}

	protected override void OnDestroyTick(float remTime)
	{
		doRecover(remTime);
	}

	private void doRecover(float time)
	{
		if (GameVars.Session.IsClient)
			return;

		if (time <= 0)
			return;


		myLiving.ReceiveEvent(new RecoverEvent(m_vitalType, m_recoverPerSecond * time, mySkill.Caster, mySkill));
	}

	public override string getSkillTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills( mySkillFunction.IsTargetingMyself? "AddRecoverOverTime." + m_vitalType + ".DescSelf" : "AddRecoverOverTime.Desc" ), m_fullRecover, m_tickTime, Duration);
	}

	public override string getTooltipHeader()
	{
		return mySkill.getName();
	}

	public override string getTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills("RecoverOverTime." + m_vitalType + ".Desc"), m_tickTime);
	}

}
