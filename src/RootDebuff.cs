/*
 * Slows the living's movement with a total-percent modifier built from one ratio parameter and an
 * optional stacking flag, and removes it again on deactivation.
 */
using UnityEngine;

[FactoryObject("Root", 2)]
public class RootDebuff : BaseBuff
{ 
	public RootDebuff(string name, int id) : base(name, id) { }
	
	private ModifiableStat m_moveStat;
	private StatModifierBase m_statModifier;
	private float m_reducePercentage;
	private bool m_stacking;
	public override bool IsPositive
	{
		get
		{
			return false;
		}
	}

	protected override bool OnInit(SerializableDataHolder parameter)
	{
		SerializableDataHolder.DependentFloat ratioInfo = parameter.getNextDFloat();
		// A missing ratio shows up as null and makes init fail.
		if(ratioInfo == null)
			return false;


		m_stacking = false;
		if (parameter.hasNextBool())
			m_stacking = parameter.getNextBool();

		// Stores one minus the ratio, so a ratio of 0.3 gives 0.7; the tooltips reverse this to
		// show 0.3.
		m_reducePercentage = 1 - ratioInfo.FinalValue;

		return true;
	}

	protected override void OnActivateEffect()
	{
		m_moveStat = myLiving.getStat(EStatType.Movespeed) as ModifiableStat;
		m_statModifier = new StatModifierTotalPercent(m_reducePercentage, m_stacking);
		m_moveStat.addModifier(m_statModifier, true);

		// The root visual is spawned only on a server or in single player, while the stat change
		// runs everywhere.
		if (GameVars.Session.IsServerOrSingleplayer)
		{
			myLiving.CreateEffectOnMe("Magic/Root", EHeightPlace.Center, true);
		}
	}

	protected override void OnDeactivateEffect()
	{
		m_moveStat.removeModifier(m_statModifier, true);
	}

	public override string getSkillTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "Add" + Name + ".DescSelf" : "Add" + Name + ".Desc"), Duration, 1 - m_reducePercentage);
	}

	public override string getTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills("Root.Desc"), 1 - m_reducePercentage);
	}
}
