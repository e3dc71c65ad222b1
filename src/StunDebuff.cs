/// <summary>
/// Stuns the living while active. On a server, activating a stun also removes other stun buffs from
/// the living's buff list.
/// </summary>
[FactoryObject("Stun", 1)]
public class StunDebuff : BaseBuff
{ 
	public StunDebuff(string name, int id) : base(name, id) {}

	public override bool IsPositive
	{
		get
		{
			return false;
		}
	}

	protected override void OnActivateEffect()
	{
		myLiving.IsStunned = true;

		//kill double effect (old stun)
		if (GameVars.Session.IsServer)
		{
			for (int i = 0; i < myLiving.BuffCount; ++i)
			{
				StunDebuff other = myLiving.getBuffFromList(i) as StunDebuff;
				if (other != null && other != this)
				{
					myLiving.remBuff(i);
				}
			}
		}

	}

	protected override void OnDeactivateEffect()
	{
		// Clears the flag outright rather than counting the stuns that are active.
		myLiving.IsStunned = false;
	}

	public override string getTooltipLine()
	{
		return CUtils.Format(UIManager.GetLngSkills("Stun.Desc"));
	}
}
