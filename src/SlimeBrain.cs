/*
 * Slime AI that attacks by jumping at its aggro target in bursts. OnThink, every 0.25 seconds,
 * moves from Think to Pause once there is a target. OnUpdate then counts time, presses the jump
 * input through the AI adapter, moves towards the target with boosted move speed, and returns to
 * Think on landing. Losing the target at any point resets the speed and the state, and subclasses
 * tune the behaviour through the virtual properties.
 */
using UnityEngine;

[FactoryObject("Slime")]
public class SlimeBrain : BaseAIBrain {
    public SlimeBrain(string name)
        : base(name)
    {
    }
	
	public virtual int MaxJumpsConsecutive {
		get { return 3; }
	}
	
	public virtual float MaxJumpHeight {
		get { return 2.0f; }
	}
	
	public virtual float ChanceForAbility	{
		get { return 0.0f; }
	}
	
	public virtual float AttackRange {
		get { return 3.0f; }
	}
	
	public virtual float WaitBetweenSingleJump {
		get { return 0.5f; }
	}
	
	public virtual float WaitBetweenAllJumps {
		get { return 3.0f; }
	}
	
	public virtual float JumpSpeedModifier {
		get { return 5.0f; }
	}	
	
	public virtual EDamageType DamageType {
		get { return EDamageType.Physical; }		
	}
	
	public virtual CUtils.EHitNumberType HitNumberType {
		get { return CUtils.EHitNumberType.Damage; }
	}
	
    private int m_jumpAmount;

    private ESlimeState m_myState;
	
	private float m_waitJump;
	
	private StatModifierTotalPercent m_moveModifier;
	
    enum ESlimeState
    {
		Think,
		Pause,
        IsJumpAttackingStart,
		IsJumpAttacking,
        Ability
    }

    protected override void OnInit()
    {
        setThinkInterval(0.25f);
        MyMob.setGravityFactor(2.0f);
        MyMob.setJumpHeight(MaxJumpHeight);
		// A total-percent modifier of 1 leaves move speed unchanged; its Value is raised during a
		// jump and set back to 1 on landing or when the target is lost.
		m_moveModifier = new StatModifierTotalPercent(1.0f, true);
		ModifiableStat moveStat = MyMob.getStat(EStatType.Movespeed) as ModifiableStat;
		moveStat.addModifier(m_moveModifier, true);
    }

    protected override void OnThink()
    {
        switch (m_myState)
        {
            case ESlimeState.Think:
                if (myAggro.Target != null)
                {
                    m_waitJump = 0.0f;
                    m_myState = ESlimeState.Pause;
                    stopMoving();
                }
                break;
			case ESlimeState.Pause:
				lookAt(myAggro.Target);
				break;
            case ESlimeState.Ability:
                break;
        }
    }

    protected override void OnUpdate()
    {
		if(myAggro.Target == null) {
			m_moveModifier.Value = 1;
			m_myState = ESlimeState.Think;
		}
        switch (m_myState)
        {
		case ESlimeState.Pause:
			m_waitJump += BaseManager<SGTimeManager>.Instance.DeltaTime;
			// With the defaults, up to three jumps happen, each after more than 0.5 seconds of
			// Pause. After the third, Pause must last more than 3 seconds before the count resets,
			// and the same update can then jump at once.
			if(m_jumpAmount >= MaxJumpsConsecutive && m_waitJump > WaitBetweenAllJumps) {
				m_jumpAmount = 0;
			}
			if(m_jumpAmount < MaxJumpsConsecutive && m_waitJump > WaitBetweenSingleJump) {
				m_waitJump = 0;
				if(myAggro.Target != null) {
					//execute an attack with a small jump
					++m_jumpAmount;
					
					m_moveModifier.Value = JumpSpeedModifier;
					myAdapter.changeInput(AdapterNames.ACTION_JUMP, true, true);
					m_myState = ESlimeState.IsJumpAttackingStart;
					moveTo(myAggro.Target.Position);
				}
			}
			break;
        case ESlimeState.IsJumpAttackingStart:
			m_waitJump += BaseManager<SGTimeManager>.Instance.DeltaTime;
			if(MyMob.IsJumping) {
				m_myState = ESlimeState.IsJumpAttacking;
			}
			// m_waitJump was reset when the jump started, so this gives up if no jump begins
			// within one second.
			if(m_waitJump > 1.0f) { //fallback
				m_myState = ESlimeState.Think;
			}
            break;
		case ESlimeState.IsJumpAttacking:
			if(!MyMob.IsJumping && MyMob.IsGrounded) {
				m_moveModifier.Value = 1;
				m_myState = ESlimeState.Think;
				stopMoving();
			}
			break;
        case ESlimeState.Ability:
           
            break;
        }
    }
	
	public override void OnBrainEvent(object sender, AnimationEvent aevent) {
		// Damages each entity within AttackRange on the entities layer that can receive damage,
		// skipping Livings of the mob's own faction; entities that are not Livings are hit
		// regardless of faction.
		if (aevent.stringParameter.Equals("AEDD"))
        {
            Collider[] hits = Physics.OverlapSphere(MyMob.Position, AttackRange, (int)LayerHelper.OnlyEntities);
            for(int i = 0; i < hits.Length; ++i) {
                WorldEntity entity = hits[i].GetComponent<WorldEntity>();
                if(entity == null || !entity.CanReceiveDamage) { continue; }
                Living living = entity as Living;
                if(living != null && living.FactionID == MyMob.FactionID) { continue; }
				MyMob.addDamageToEntity(entity, 1.0f, DamageType, HitNumberType, null, null, null);
            }
        }
	}
}
