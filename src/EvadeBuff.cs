/*
 * Hidden, local buff that moves the living along its facing for as long as it keeps using a skill,
 * and cancels itself once the skill ends.
 */
using UnityEngine;

[FactoryObject("Evade", 0)]
public class EvadeBuff : BaseBuff
{ 
	public EvadeBuff(string name, int id) : base(name, id) {}
	
	public override bool IsHidden
	{
		get
		{
			return true;
		}
	}

	public override bool IsLocalBuff
	{
		get
		{
			return true;
		}
	}

	Vector3 m_Direction;

	protected override void OnActivateEffect()
	{
		myLiving.IsEvading = true;
		m_Direction = myLiving.DirectionForward;
		// The direction is captured once, so turning during the evade does not change the path.
		m_Direction *= 2.5f;
	}

	protected override void OnUpdate()
	{
		if(myLiving.IsUsingSkill)
		{
			myLiving.SetMove(m_Direction, false);
			myLiving.setRotation(m_Direction.normalized, true);
		}
		else
		{
			CancelBuff();
		}
	}

	protected override void OnDeactivateEffect()
	{
		myLiving.IsEvading = false;
	}
}
