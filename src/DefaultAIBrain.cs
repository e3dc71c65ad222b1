/*
 * Melee AI that picks one attack behaviour at a time and steps it through its sub-states. OnThink
 * picks a new attack only when none is pending, taking the first one whose condition holds
 * together with the current aggro target. OnUpdate then drives that attack each frame through
 * approaching, sidestepping to get sight, waiting and execution, until Finished or a lost target
 * clears it.
 */
using UnityEngine;
using System.Collections.Generic;

[FactoryObject("Default")]
public class DefaultAIBrain : BaseAIBrain {
	protected List<AttackBehaviour> myAttackBehaviours;
	
	private AttackBehaviour m_nextAttack;
	private Living m_nextTarget;
	private float m_timeUntilDropAttack;
	private float m_timeWithoutLOS;
	private Vector3? m_betterPosition;

	public DefaultAIBrain(string name)
	: base(name) {
		myAttackBehaviours = new List<AttackBehaviour>();
	}

	protected void addBehaviour(AttackBehaviour.AttackConfig attackConfig) {
		myAttackBehaviours.Add(new AttackBehaviour(attackConfig));
	}

	protected void addBehaviour(AttackBehaviour.Condition condition, AttackBehaviour.AttackConfig attackConfig) {
		myAttackBehaviours.Add(new AttackBehaviour(condition, attackConfig));
	}

	protected override void OnInit() {
		//auf was der mob reagiert. Hier tick regeln. Eine sekunde ist unrealistisch wenn der ai denkt! => 0,5sec denken
		setThinkInterval(0.5f);
		// Adds one behaviour whose distances scale with the mob's attack distance; with an attack
		// distance of 4, the first two values become 1 and 3.
		addBehaviour(new AttackBehaviour.AttackConfig(0.25f*MyMob.getAttackDistance(), 0.75f*MyMob.getAttackDistance(), 0.5f, 0.0f, 0.25f, 2.0f));
	}

	protected override void OnThink() {
		//entscheidungsfindung:
		if(m_nextAttack != null) {
			//I need to get into reach, after that i'll do an attack
			return;
		}
		List<AttackBehaviour> possibleAttacks = getPossibleAttacks();

		m_nextAttack = possibleAttacks[0];
		m_nextTarget = myAggro.Target;

		m_nextAttack.CurrentState = AttackBehaviour.SubState.GetIntoReach;
		// Allows up to one second of in-game time during which the aggro target may differ from
		// the picked target.
		m_timeUntilDropAttack = 1.0f;
	}

	protected override void OnUpdate() {
		if(myAggro.Target == null) {
			m_nextAttack = null;
		}
		if(m_nextAttack != null) {
			switch(m_nextAttack.CurrentState) {
			case AttackBehaviour.SubState.GetIntoReach:
				//Ziel noch vorhanden
				if(m_nextTarget != myAggro.Target) {
					// This countdown is not reset when the targets match again, so separate
					// periods of mismatch add up.
					m_timeUntilDropAttack -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime; //von der ingamezeit abziehen (wird quasi tot reagiert)
					if(m_timeUntilDropAttack < 0.0f) {
						stopMoving();
						m_nextAttack = null;
						return;
					}
				}

				if(m_betterPosition != null) {
					//wenn ziel erreicht, rest anfordern
					if(!isMoving) {
						m_betterPosition = null;
					}
				} else {
					if(isCloseEnoughToAttack()) {
						// When the mob is in range but falling or has no sight of the target, it
						// sidesteps to a spot that can see the target; otherwise the attack moves
						// to its next sub-state.
						if(isFalling || !checkLOS(m_nextTarget)) {
							//behind locked
							m_betterPosition = calcBetterPosition(false);

							moveTo(m_betterPosition.Value);
							lookAt(m_betterPosition.Value);
						} else {
							m_nextAttack.nextState();
						}
					} else {
						if(checkLOS(m_nextTarget)) { //outside of inner radius
							m_timeWithoutLOS = 0.0f;
						} else {
							m_timeWithoutLOS += BaseManager<SGTimeManager>.Instance.DeltaTime; //not effect by ingame times
						}
						// After more than 2 seconds without sight, the mob moves towards the
						// target while it is farther than 3 units away, and then sidesteps,
						// choosing a random side if no spot can see the target.
						if(m_timeWithoutLOS > 2.0f) {
							//get to the position
							if ((MyMob.Position - m_nextTarget.Position).magnitude > 3.0f) {
								if(!isMoving) {
									moveTowards(m_nextTarget, 3.0f, true);
								}
								lookAt(m_nextTarget);
							} else {
								m_timeWithoutLOS = 0.0f;
								m_betterPosition = calcBetterPosition(true);

								moveTo(m_betterPosition.Value);
								lookAt(m_betterPosition.Value);
							}
						} else {
							if(!isMoving) { //not auto. in enemy direction. DistanceToMove is more important than DistanceToStop
								moveTowards(m_nextTarget, m_nextAttack.AttackCFG.DistanceToMove, true);
							}
							lookAt(m_nextTarget);
						}
					}
				}
				break;
			case AttackBehaviour.SubState.WaitAndWalk:
				lookAt(m_nextTarget);
				if(isCloseEnoughAtTarget()) {
					m_nextAttack.nextState();
				} else {
					m_nextAttack.Wait();
				}
				break;
			case AttackBehaviour.SubState.WaitBeforeAttack:
				if(isMoving) {
					stopMoving();
				}
				m_nextAttack.Wait();
				break;
			case AttackBehaviour.SubState.Execution:
				lookAt(m_nextTarget);
				m_nextAttack.DoAttack(MyMob, myAdapter);
				m_nextAttack.Wait();
				break;
			case AttackBehaviour.SubState.WaitAfterAttack:
				lookAt(m_nextTarget);
				if(MyMob.IsAttacking) {
					m_nextAttack.IsReady();
				} else {
					m_nextAttack.Wait();
				}
				break;
			// Clearing the attack lets the next OnThink choose a new one.
			case AttackBehaviour.SubState.Finished:
				m_nextAttack = null;
				break;
			}
		}
	}

	bool isFalling { get { return MyMob.IsFalling && !MyMob.IsGrounded; } }

	protected override void OnDisable() {
		//am ende der die spezifische behavior zurücksetzten
		m_nextAttack = null;
	}

	protected List<AttackBehaviour> getPossibleAttacks() {
		List<AttackBehaviour> attacks = new List<AttackBehaviour>();

		foreach (AttackBehaviour attack in myAttackBehaviours) {
			if(attack.checkCondition(MyMob)) {
				attacks.Add(attack);
			}
		}

		return attacks;
	}

	protected bool isCloseEnoughToAttack() {
		return (MyMob.Position - m_nextTarget.Position).magnitude < m_nextAttack.AttackCFG.DistanceToAttack;
	}

	protected bool isCloseEnoughAtTarget() {
		return (MyMob.Position - m_nextTarget.Position).magnitude < m_nextAttack.AttackCFG.DistanceToMove;
	}

	/// <summary>
	/// Crosses the horizontal direction to the target with up to get a sideways unit vector, then
	/// tries 1, 2 and 3 units to alternating sides (+1, -1, +2, ...) and returns the first spot
	/// with sight. Example: a mob at the origin and a target at (0,5,4) give a sideways vector of
	/// (-1,0,0). A target straight above or below yields a zero vector, so every candidate is the
	/// mob's own position.
	/// </summary>
	private Vector3 calcBetterPosition(bool randomSideWhenFailed) {
		//get pseudo normal vector
		Vector3 delta = m_nextTarget.Position - MyMob.Position;
		delta = Vector3.Cross(new Vector3(delta.x, 0.0f, delta.z), Vector3.up).normalized;
		//calc the side where it is possible to see him!
		for(int i = 1; i < 4; ++i) {
			if(checkLOSFrom(MyMob.Position + i * delta, m_nextTarget)) {
				return MyMob.Position + i * delta;
			}
			if(checkLOSFrom(MyMob.Position - i * delta, m_nextTarget)) {
				return MyMob.Position - i * delta;
			}
		}

		if (randomSideWhenFailed) {
			// Mathf.Sign returns 1 or -1 here, so the fallback is one unit to a random side.
			return MyMob.Position + Mathf.Sign(Random.value - 0.5f) * delta;
		}
		return getRandomMoveTarget(3, 3.0f);
	}
}
