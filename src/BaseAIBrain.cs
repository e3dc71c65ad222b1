/*
 * Drives a mob's AI each frame: it chooses between inactive, roaming and aggressive states,
 * wanders near its spawn point, steers toward targets, and checks line of sight. Init must run
 * first, because it records the spawn point, registers the brain with the entity manager and
 * settles the first state. After Init, StartThinking lets the think timer run. Update counts that
 * timer down, runs roaming or OnThink when it expires, then steers, pushes away from nearby mobs,
 * writes the result to the adapter's movement axes and recomputes the state. The aggro object
 * decides whether the state is aggressive. Subclasses hook in through the virtual On* methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseAIBrain
{
	protected enum BrainState
	{
		Inactive = 0,
		Roaming = 1,
		Aggressive = 2
	}

	protected AIAdapter myAdapter;

	public Mob MyMob;

	/// <summary>
	/// Roaming ticks left to wait before picking a new roam. PauseThinkingFor also writes it, so a
	/// pause only delays roaming, not OnThink.
	/// </summary>
	private int m_currentWaitTicks;

	protected bool doPatrol;

	private bool m_think;

	private float m_thinkInterval;

	private float m_thinkTime;

	private bool m_doMoving;

	protected bool doRoaming = true;

	private float m_roamingSpeed = 0.5f;

	private float m_roamingRange = 8f;

	private int m_roamingWaitTicks = 10;

	private BrainState m_myBrainState;

	/// <summary>
	/// Steering vector for the current frame only. UpdateMovement fills it, ApplyMovement uses it
	/// and resets it to zero.
	/// </summary>
	private Vector2 m_move;

	protected Vector3 m_spawnPoint;

	protected Vector3 myMoveTarget;

	private WorldEntity m_moveEntity;

	/// <summary>
	/// Distance at which the move counts as arrived. internMoveTo raises it to at least the
	/// collider radius.
	/// </summary>
	private float m_moveNeedDistance;

	private Vector3 m_lastPosition;

	/// <summary>
	/// Real time, in seconds, the mob has moved less than 0.01 per frame while moving. Past 1
	/// second, a move to a fixed position is abandoned.
	/// </summary>
	private float m_timeWithoutDistance;

	public string MyName
	{
		get;
		private set;
	}

	protected float myRoamingSpeed
	{
		get
		{
			return m_roamingSpeed;
		}
		set
		{
			m_roamingSpeed = Mathf.Clamp01(value);
		}
	}

	protected float myRoamingRange
	{
		get
		{
			return m_roamingRange;
		}
		set
		{
			m_roamingRange = Mathf.Max(0f, value);
		}
	}

	protected int myRoamingWaitTicks
	{
		get
		{
			return m_roamingWaitTicks;
		}
		set
		{
			m_roamingWaitTicks = value;
		}
	}

	public bool isThinking => m_think;

	protected bool isMoving => m_doMoving;

	protected bool hasMovingTarget => m_moveEntity != null;

	protected BrainAggro myAggro => MyMob.BrainAggro;

	/// <summary>
	/// The setter calls updateBrainstate before storing the new value, so updateBrainstate still
	/// sees the old state and can detect the start or end of a fight.
	/// </summary>
	protected BrainState myBrainState
	{
		get
		{
			return m_myBrainState;
		}
		set
		{
			if (m_myBrainState != value)
			{
				updateBrainstate(value);
			}
			m_myBrainState = value;
		}
	}

	public BaseAIBrain(string name)
	{
		MyName = name;
	}

	/// <summary>
	/// At this point m_think is false, so calcBrainState always ends Inactive.
	/// </summary>
	public void Init(AIAdapter ba, Mob mob)
	{
		m_think = false;
		myAdapter = ba;
		MyMob = mob;
		m_spawnPoint = MyMob.Position;
		BaseManager<EntityManager>.Instance.registerBrain(this);
		OnInit();
		calcBrainState();
	}

	protected virtual void OnInit()
	{
	}

	public void Destroy()
	{
		StopThinking();
		BaseManager<EntityManager>.Instance.unregisterBrain(this);
		OnDestroy();
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Thinking only ticks when a positive interval is set and the state isn't Inactive. Movement,
	/// anti-overlap and the state check still run every frame, so moves started elsewhere keep
	/// going.
	/// </summary>
	public void Update()
	{
		if (m_think && m_thinkInterval > 0f && myBrainState != BrainState.Inactive)
		{
			// The timer uses in-game time, so it slows or pauses with the game clock.
			m_thinkTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
			if (m_thinkTime < 0f)
			{
				m_thinkTime = m_thinkInterval;
				if (myBrainState == BrainState.Roaming)
				{
					UpdateRoaming();
				}
				else if (myBrainState == BrainState.Aggressive)
				{
					OnThink();
				}
			}
		}
		UpdateMovement();
		ApplyMovement();
		calcBrainState();
		OnUpdate();
	}

	/// <summary>
	/// Skipped while a move is under way or while patrolling. Otherwise it waits out the tick
	/// counter and then either picks a roam target or, with roaming off, just turns to a new
	/// heading.
	/// </summary>
	protected virtual void UpdateRoaming()
	{
		if (m_doMoving || doPatrol)
		{
			return;
		}
		if (m_currentWaitTicks > 0)
		{
			m_currentWaitTicks--;
			return;
		}
		// If myRoamingWaitTicks times the variance is below 1, the spread is 2. With 10 wait
		// ticks, the next wait is then 10 + 2*(r-0.5), truncated to about 9 to 11 ticks.
		float waitSpread = 2f * Mathf.Max(1f, myRoamingWaitTicks * CGlobals.AI_ROAMING_TICK_VARIANCE);
		m_currentWaitTicks = (int)(myRoamingWaitTicks + waitSpread * (UnityEngine.Random.value - 0.5f));
		if (doRoaming)
		{
			Vector3 randomRoamingTarget = getRandomRoamingTarget();
			float targetDistance = Vector3.Distance(m_spawnPoint, randomRoamingTarget);
			// Rejects a target that lies beyond the roaming range from spawn while the mob is
			// currently closer to spawn than that target. A mob that has drifted out can still
			// roam back inward.
			if (targetDistance > m_roamingRange && Vector3.Distance(m_spawnPoint, MyMob.Position) < targetDistance)
			{
				return;
			}
			if (myAggro.MovesAwayFromFriend(MyMob.Position, randomRoamingTarget, m_roamingRange))
			{
				return;
			}
			moveTo(randomRoamingTarget, true);
			return;
		}
		// When the mob stands still, it waits twice as long and only turns. It tries up to five
		// random headings and keeps the first whose point 5 units ahead is visible. The last try
		// is taken unconditionally.
		m_currentWaitTicks *= 2;
		int headingTries = 5;
		float lookDistance = 5f;
		for (int i = 0; i < headingTries; i++)
		{
			float heading = UnityEngine.Random.value * 360f;
			if (i == headingTries - 1 || canSeeTo(MyMob.CenterPosition + Quaternion.AngleAxis(heading, Vector3.up) * Vector3.forward * lookDistance))
			{
				rotate(heading);
				break;
			}
		}
	}

	/// <summary>
	/// The distance is 25% to 50% of the roaming range. For example, a range of 8 gives 2 to 4
	/// units in any direction.
	/// </summary>
	protected Vector3 getRandomRoamingTarget()
	{
		return getRandomMoveTargetInDirection(1, myRoamingRange * (0.25f + UnityEngine.Random.value / 4f), Vector3.forward, 360f);
	}

	protected Vector3 getRandomRoamingTarget(int tries)
	{
		return getRandomMoveTargetInDirection(tries, myRoamingRange * (0.25f + UnityEngine.Random.value / 4f), Vector3.forward, 360f);
	}

	protected Vector3 getRandomMoveTarget(float distance)
	{
		return getRandomMoveTargetInDirection(1, distance, Vector3.forward, 360f);
	}

	protected Vector3 getRandomMoveTarget(int tries, float distance)
	{
		return getRandomMoveTargetInDirection(tries, distance, Vector3.forward, 360f);
	}

	protected Vector3 getRandomMoveTargetInDirection(float distance, Vector3 direction, float radius)
	{
		return getRandomMoveTargetInDirection(1, distance, direction, radius);
	}

	/// <summary>
	/// Clamps the tries to 1..5 and keeps the candidate farthest from the mob. If every candidate
	/// has distance 0, the mob's current position comes back.
	/// </summary>
	protected Vector3 getRandomMoveTargetInDirection(int tries, float distance, Vector3 direction, float radius)
	{
		if (tries < 1)
		{
			tries = 1;
		}
		if (tries > 5)
		{
			tries = 5;
		}
		Vector3 result = MyMob.Position;
		float bestDistance = 0f;
		for (int i = 0; i < tries; i++)
		{
			Vector3 candidate = internGetRandomMoveTargetInDirection(distance, direction, radius);
			float candidateDistance = Vector3.Distance(MyMob.Position, candidate);
			if (candidateDistance > bestDistance)
			{
				bestDistance = candidateDistance;
				result = candidate;
			}
		}
		return result;
	}

	/// <summary>
	/// Flattens the direction to the ground plane and turns it by a random angle in [-radius/2,
	/// radius/2] degrees, so 360 allows any heading. A sphere the size of the collider is cast
	/// along it. On a hit, the point stops one collider radius short of the obstacle. The height is
	/// then snapped to the biome's entity height.
	/// </summary>
	private Vector3 internGetRandomMoveTargetInDirection(float distance, Vector3 direction, float radius)
	{
		direction = new Vector3(direction.x, 0f, direction.z);
		Vector3 result;
		Vector3 moveDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(-0.5f * radius, 0.5f * radius), Vector3.up) * direction;
		if (Physics.SphereCast(MyMob.CenterPosition, MyMob.ColliderRadius, moveDirection, out var hitInfo, distance, MyMob.IsInterior ? LayerHelper.AllWorldColliders : LayerHelper.WorldObjectsAndStuff))
		{
			result = MyMob.Position + (hitInfo.distance - MyMob.ColliderRadius) * moveDirection;
		}
		else
		{
			result = MyMob.Position + distance * moveDirection;
		}
		result = new Vector3(result.x, TalDoriaWorldGen.getBiomeEntityHeight(result), result.z);
		return result;
	}

	private void UpdateMovement()
	{
		if (!m_doMoving)
		{
			return;
		}
		// Inside the arrival distance m_move stays zero, so only the anti-overlap push moves the
		// mob.
		if (Vector3.Distance(MyMob.Position, myMoveTarget) > m_moveNeedDistance)
		{
			Vector3 moveDir = calcMoveDir(myMoveTarget);
			m_move = new Vector2(moveDir.x, moveDir.z).normalized;
		}
		if (Vector3.Distance(m_lastPosition, MyMob.Position) < 0.01f)
		{
			m_timeWithoutDistance += BaseManager<SGTimeManager>.Instance.DeltaTime;
		}
		else
		{
			m_timeWithoutDistance = 0f;
		}
		m_lastPosition = MyMob.Position;
		// When following an entity, the target is recomputed each frame to stay needDistance short
		// of it. This branch never stops the move by itself, and the stall timeout doesn't apply
		// here.
		if (m_moveEntity != null)
		{
			myMoveTarget = calcMoveTarget(m_moveEntity.Position, m_moveNeedDistance);
		}
		else if (isAt(myMoveTarget, m_moveNeedDistance) || m_timeWithoutDistance > 1f)
		{
			stopMoving();
		}
	}

	private void ApplyMovement()
	{
		Vector2 antiOverlappingMovement = getAntiOverlappingMovement();
		// The anti-overlap push is blended in and the sum normalized, so steering always has unit
		// length before any roaming slowdown.
		m_move = (m_move + antiOverlappingMovement * CGlobals.AI_ANTIOVERLAPPING_FACTOR).normalized;
		if (myBrainState == BrainState.Roaming)
		{
			// Roaming moves at myRoamingSpeed, which is clamped to 0..1, times full speed.
			m_move *= myRoamingSpeed;
		}
		// An axis is only written when its value is nonzero, so a zero component leaves that axis
		// untouched on the adapter.
		if (m_move.x != 0f)
		{
			myAdapter.changeAxis(AdapterNames.AXIS_MOVING_HORIZONTAL, m_move.x);
		}
		if (m_move.y != 0f)
		{
			myAdapter.changeAxis(AdapterNames.AXIS_MOVING_VERTICAL, m_move.y);
		}
		m_move = Vector2.zero;
	}

	/// <summary>
	/// Sums unit vectors pointing away from each non-player living within 1.5 collider radii. For
	/// example, with the mob at x=0 and another at x=1, the push is (-1, 0). An exact overlap gets
	/// a random direction so the two can separate.
	/// </summary>
	private Vector2 getAntiOverlappingMovement()
	{
		List<Living> allLivingsInArea = BaseManager<EntityManager>.Instance.getAllLivingsInArea(MyMob.Position, MyMob.ColliderRadius * 1.5f);
		if (allLivingsInArea.Count == 0)
		{
			return Vector2.zero;
		}
		allLivingsInArea.Remove(MyMob);
		if (allLivingsInArea.Count == 0)
		{
			return Vector3.zero;
		}
		Vector2 push = Vector3.zero;
		foreach (Living other in allLivingsInArea)
		{
			if (!(other is Player))
			{
				if (MyMob.Position == other.Position)
				{
					float angle = (float)Math.PI * 2f * UnityEngine.Random.value;
					push += new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				}
				else
				{
					push += new Vector2(MyMob.Position.x - other.Position.x, MyMob.Position.z - other.Position.z).normalized;
				}
			}
		}
		return push.normalized;
	}

	protected virtual void OnThink()
	{
	}

	protected virtual void OnUpdate()
	{
	}

	/// <summary>
	/// Runs when the brain is not yet thinking, or when no positive interval is set, so OnEnable
	/// can fire again in the second case.
	/// </summary>
	public void StartThinking()
	{
		if (!m_think || m_thinkInterval <= 0f)
		{
			m_think = true;
			calcBrainState();
			OnEnable();
		}
	}

	public void PauseThinkingFor(float seconds)
	{
		m_currentWaitTicks = (int)(seconds / m_thinkInterval);
	}

	public void StopThinking()
	{
		if (m_think)
		{
			m_think = false;
			calcBrainState();
			stopMoving();
			OnDisable();
		}
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	public virtual void OnBrainEvent(object sender, AnimationEvent aevent)
	{
	}

	public void moveTowards(WorldEntity targetEntity)
	{
		moveTowards(targetEntity, 0f, false);
	}

	public void moveTowards(WorldEntity targetEntity, bool look)
	{
		moveTowards(targetEntity, 0f, look);
	}

	public void moveTowards(WorldEntity targetEntity, float needDistance)
	{
		internMoveTo(calcMoveTarget(targetEntity.Position, needDistance), needDistance, targetEntity, false);
	}

	public void moveTowards(WorldEntity targetEntity, float needDistance, bool look)
	{
		internMoveTo(calcMoveTarget(targetEntity.Position, needDistance), needDistance, targetEntity, look);
	}

	public void moveTo(Vector3 targetPosition)
	{
		internMoveTo(targetPosition, 0f, null, false);
	}

	public void moveTo(Vector3 targetPosition, bool look)
	{
		internMoveTo(targetPosition, 0f, null, look);
	}

	/// <summary>
	/// Resets the stall timer so a new move isn't cancelled by time stuck on the previous one. For
	/// example, a need distance of 0 with a collider radius of 0.5 becomes 0.5.
	/// </summary>
	private void internMoveTo(Vector3 targetPosition, float needDistance, WorldEntity targetEntity, bool look)
	{
		m_timeWithoutDistance = 0f;
		myMoveTarget = targetPosition;
		m_moveNeedDistance = needDistance;
		m_moveEntity = targetEntity;
		if (m_moveNeedDistance < MyMob.ColliderRadius)
		{
			m_moveNeedDistance = MyMob.ColliderRadius;
		}
		if (look)
		{
			lookAt(targetPosition);
		}
		m_doMoving = true;
	}

	protected Vector3 calcMoveDir(Vector3 target)
	{
		return target - MyMob.Position;
	}

	/// <summary>
	/// Returns the point on the line toward the target that lies needDistance short of it. For
	/// example, a target 10 away with needDistance 2 gives a point 8 along. If the target is
	/// already closer than needDistance, the point falls behind the mob.
	/// </summary>
	protected Vector3 calcMoveTarget(Vector3 target, float needDistance)
	{
		return MyMob.Position + (Vector3.Distance(MyMob.Position, target) - needDistance) * calcMoveDir(target).normalized;
	}

	public void stopMoving()
	{
		m_doMoving = false;
		m_moveEntity = null;
		m_moveNeedDistance = 0f;
		m_timeWithoutDistance = 0f;
	}

	/// <summary>
	/// The default tolerance is a quarter of the collider radius, measured on the ground plane.
	/// </summary>
	public bool isAt(Vector3 pos)
	{
		return isAt(pos, 0.25f * MyMob.ColliderRadius, false);
	}

	public bool isAt(Vector3 pos, float maxDistance)
	{
		return isAt(pos, maxDistance, false);
	}

	public bool isAt(Vector3 pos, bool useY)
	{
		return isAt(pos, 0.25f * MyMob.ColliderRadius, useY);
	}

	public bool isAt(Vector3 pos, float maxDistance, bool useY)
	{
		return getDistance(pos, useY) <= maxDistance;
	}

	public void lookAt(WorldEntity liv)
	{
		if (!(liv == null))
		{
			lookAt(liv.Position);
		}
	}

	public void lookAt(Vector3 pos)
	{
		Vector3 forward = pos - MyMob.Position;
		forward.y = 0f;
		MyMob.setRotation(forward);
	}

	public void rotate(float rotation)
	{
		MyMob.setRotation(rotation);
	}

	/// <summary>
	/// Resets the countdown, so the first think happens one full interval later.
	/// </summary>
	protected void setThinkInterval(float interval)
	{
		m_thinkInterval = interval;
		m_thinkTime = m_thinkInterval;
	}

	/// <summary>
	/// Priority order: not thinking gives Inactive, having an aggro target gives Aggressive, and
	/// anything else gives Roaming.
	/// </summary>
	protected void calcBrainState()
	{
		if (!m_think)
		{
			myBrainState = BrainState.Inactive;
		}
		else if (myAggro.Target != null)
		{
			myBrainState = BrainState.Aggressive;
		}
		else
		{
			myBrainState = BrainState.Roaming;
		}
	}

	protected void updateBrainstate(BrainState newBrainState)
	{
		// Every state change cancels the current move, so each state starts its own movement
		// afresh.
		stopMoving();
		if (myBrainState != BrainState.Aggressive && newBrainState == BrainState.Aggressive)
		{
			OnFightStart();
		}
		else if (myBrainState == BrainState.Aggressive && newBrainState != BrainState.Aggressive)
		{
			OnFightEnd();
		}
		OnBrainStateChanged();
	}

	protected virtual void OnBrainStateChanged()
	{
	}

	protected virtual void OnFightStart()
	{
	}

	protected virtual void OnFightEnd()
	{
	}

	public float getDistance(Living liv)
	{
		return getDistance(liv.Position, false);
	}

	public float getDistance(Vector3 pos)
	{
		return getDistance(pos, false);
	}

	public float getDistance(Living liv, bool useY)
	{
		return getDistance(liv.Position, useY);
	}

	/// <summary>
	/// Without useY, height is ignored and only x/z distance counts.
	/// </summary>
	public float getDistance(Vector3 pos, bool useY)
	{
		if (useY)
		{
			return Vector3.Distance(MyMob.Position, pos);
		}
		return Vector2.Distance(new Vector2(MyMob.Position.x, MyMob.Position.z), new Vector2(pos.x, pos.z));
	}

	public bool canSeeFrom(Vector3 from, Living target)
	{
		return target.CanReceiveDamage && canSeeToFrom(from, target.CenterPosition);
	}

	public bool canSee(Living target)
	{
		return target.CanReceiveDamage && canSeeTo(target.CenterPosition);
	}

	public bool canSeeTo(Vector3 pos)
	{
		return canSeeToFrom(MyMob.CenterPosition, pos);
	}

	public bool canSeeToFrom(Vector3 from, Vector3 pos)
	{
		// Visibility means no world object blocks a sphere the size of the mob's collider swept
		// along the path. Trigger colliders are ignored.
		return !raycastToPos(from, pos, MyMob.ColliderRadius, LayerHelper.WorldObjectsAndStuff, QueryTriggerInteraction.Ignore, out var _);
	}

	public bool checkLOS(Living target)
	{
		return checkLOSFrom(MyMob.Position, target);
	}

	/// <summary>
	/// The cast starts at the projectile spawn offset and uses the projectile size, so it tests
	/// whether a shot would pass. Hits on the target itself or on a living of the mob's own faction
	/// are ignored. Any collider without a WorldEntity, or any other entity, blocks the line. Debug
	/// rays show red for blocked and green for clear, for 10 seconds.
	/// </summary>
	public bool checkLOSFrom(Vector3 position, Living target)
	{
		Vector3 centerPosition = position + WeaponHelper.getProjectilePosition(MyMob);
		if (raycastAllToPos(centerPosition, target.CenterPosition, WeaponHelper.getProjectileSize(MyMob), LayerHelper.AllLOSBlocker, QueryTriggerInteraction.Ignore, out var hits))
		{
			for (int i = 0; i < hits.Length; i++)
			{
				WorldEntity hitEntity = hits[i].collider.gameObject.GetComponent<WorldEntity>();
				if (hitEntity == null)
				{
					Debug.DrawRay(centerPosition, target.CenterPosition - centerPosition, Color.red, 10f);
					return false;
				}
				if (hitEntity is Living living && (living == target || living.FactionID == MyMob.FactionID))
				{
					continue;
				}
				Debug.DrawRay(centerPosition, target.CenterPosition - centerPosition, Color.red, 10f);
				return false;
			}
		}
		Debug.DrawRay(centerPosition, target.CenterPosition - centerPosition, Color.green, 10f);
		return true;
	}

	private bool raycastToPos(Vector3 from, Vector3 to, float size, int layerMask, QueryTriggerInteraction queryTriggerInteraction, out RaycastHit hit)
	{
		Vector3 direction = to - from;
		Debug.DrawRay(from, direction, Color.blue, 10f);
		// A size of 0 falls back to a thin ray. In raycastAllToPos a size of 0 still uses a sphere
		// cast, because that check is >= 0.
		if (size > 0f)
		{
			return Physics.SphereCast(from, size, direction, out hit, direction.magnitude, layerMask, queryTriggerInteraction);
		}
		return Physics.Raycast(from, direction, out hit, direction.magnitude, layerMask, queryTriggerInteraction);
	}

	private bool raycastAllToPos(Vector3 from, Vector3 to, float size, int layerMask, QueryTriggerInteraction queryTriggerInteraction, out RaycastHit[] hits)
	{
		Vector3 direction = to - from;
		if (size >= 0f)
		{
			hits = Physics.SphereCastAll(from, size, direction, direction.magnitude, layerMask, queryTriggerInteraction);
		}
		else
		{
			hits = Physics.RaycastAll(from, direction, direction.magnitude, layerMask, queryTriggerInteraction);
		}
		return hits != null && hits.Length > 0;
	}

	protected BaseCommand getCommand(string command)
	{
		return MyMob.getCommand(command);
	}
}
