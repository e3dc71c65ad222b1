/*
 * Treasure gnome AI that waits until it has an aggro target, then keeps running to random spots
 * away from it. After fleeing long enough it opens a portal, waits three seconds of in-game time
 * and removes itself, and it never returns to Waiting.
 */
using UnityEngine;

[FactoryObject("TreasureGnome")]
public class TreasureGnomeBrain : BaseAIBrain {
    public TreasureGnomeBrain(string name)
        : base(name)
    {
    }
	
	protected override void OnInit() {
        setThinkInterval(0.5f);
    }

    protected override void OnThink() {
        switch (m_myState)
        {
			case EGnomState.Waiting:
                if (myAggro.Target != null)
                {
					m_myState = EGnomState.RunAway;
                }
                break;
			case EGnomState.RunAway:
				if(isMoving) { return; }
				Vector3 target;
				if(myAggro.Target != null) {
					//overwrite 90° so that he cant wait around broken
					target = getRandomMoveTargetInDirection(3, 3.0f, MyMob.Position - myAggro.Target.Position, 180);
					// A candidate within 0.1 of the current position is treated as no move and
					// replaced by an unrestricted random target.
					if((MyMob.Position - target).magnitude < 0.1f) {
						target = getRandomMoveTarget(3, 3.0f);
					}
				} else {
					target = getRandomMoveTarget(3, 3.0f);
				}
				moveTo(target, true);
				break;
        }
    }

    protected override void OnUpdate() {
		if(m_myState == EGnomState.RunAway) {
			m_fleeTime += BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
			// Run time includes time spent moving, but the switch waits until the current move has
			// ended.
			if(m_fleeTime > CGlobals.AI_TREASUREGNOM_DURATION && !isMoving) {
				m_fleeTime = 0.0f;
				m_myState = EGnomState.Flee;
				MyMob.CreateEffectOnMe("Mobs/GnomePortal", true);
			}
		}
		if(m_myState == EGnomState.Flee) {
			m_fleeTime += BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
			if(m_fleeTime > 3.0f) {
				m_myState = EGnomState.End;
				BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll("Mobs/GnomeTeleport", MyMob.CenterPosition, MyMob.DirectionForward);
				MyMob.DestroyMe();
			}
		}
	}
	
	private float m_fleeTime;
	
	enum EGnomState {
		Waiting,
		RunAway,
		Flee,
		End
		
	}
	
	private EGnomState m_myState;
}
