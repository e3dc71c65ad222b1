/*
 * Tracks per-enemy aggro values for one mob and exposes the enemy with the highest value as
 * Target. Raising aggro on a new enemy subscribes to that enemy's heal events, so healing raises
 * aggro further. It also fires a private event that linked friends listen to, so a friend receives
 * a scaled share. The fromFriend flag stops that share from being echoed back. Reductions,
 * removals and death unsubscribe, drop holders and recompute the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BrainAggro
{
	private class AggroHolder
	{
		public Living Living;

		public float AggroValue;

		public AggroHolder(Living liv, float value)
		{
			Living = liv;
			AggroValue = value;
		}
	}

	public Action<Living> OnAggroRaised;

	/// <summary>
	/// Fired only for enemies new to this mob and not passed on from a friend. Each friend
	/// subscribes to it through addFriend.
	/// </summary>
	private Action<Living, float> OnInternAggroRaised;

	private List<AggroHolder> m_aggroHolders;

	private AggroHolder m_currentTarget;

	private List<Mob> m_friendList;

	/// <summary>
	/// Divides healing amounts in OnEnemyGotHealed, so the aggro from healing is scaled relative to
	/// this factor.
	/// </summary>
	private float m_curDmgFactor;

	public Living Target => (m_currentTarget != null) ? m_currentTarget.Living : null;

	public BrainAggro()
	{
		m_aggroHolders = new List<AggroHolder>();
		m_friendList = new List<Mob>();
	}

	public void setDmgFactor(float value)
	{
		m_curDmgFactor = value;
	}

	public void OnDie()
	{
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			BaseManager<EventManager>.Instance.remListener(aggroHolder.Living, EventManager.EConditionType.Final, EventManager.EEventType.RecoverEvent, OnEnemyGotHealed);
		}
		m_aggroHolders.Clear();
		calcTarget();
		remAllFriends();
	}

	private void debugLog()
	{
	}

	public void RaiseAggro(Living liv, float value)
	{
		RaiseAggro(liv, value, false);
	}

	/// <summary>
	/// An existing enemy only gains value and can only take over the target, never lose it. A
	/// brand-new enemy, when the list is empty, is scaled by the first-contact factor before being
	/// added and announced.
	/// </summary>
	private void RaiseAggro(Living liv, float value, bool fromFriend)
	{
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			if (aggroHolder.Living == liv)
			{
				aggroHolder.AggroValue += value;
				updateTarget(aggroHolder);
				debugLog();
				return;
			}
		}
		if (m_aggroHolders.Count == 0)
		{
			value *= CGlobals.AI_AGGRO_FIRST_CONTACT;
		}
		addEnemy(liv, value);
		if (OnInternAggroRaised != null && !fromFriend)
		{
			OnInternAggroRaised(liv, value);
		}
		if (OnAggroRaised != null)
		{
			OnAggroRaised(liv);
		}
		debugLog();
	}

	public void RemoveAggro(Living liv)
	{
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			if (aggroHolder.Living == liv)
			{
				remEnemy(aggroHolder);
				calcTarget();
				debugLog();
				break;
			}
		}
	}

	public void ReduceAggro(Living liv, float value)
	{
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			if (aggroHolder.Living == liv)
			{
				aggroHolder.AggroValue -= value;
				// Strictly below zero removes the enemy, while exactly zero keeps it. If the
				// reduced enemy was the target, calcTarget runs because it may no longer be the
				// highest.
				if (aggroHolder.AggroValue < 0f)
				{
					remEnemy(aggroHolder);
				}
				else if (aggroHolder == m_currentTarget)
				{
					calcTarget();
				}
				debugLog();
				break;
			}
		}
	}

	public void ReduceAllAggroByDistance(Vector3 position)
	{
		if (m_aggroHolders.Count != 0)
		{
			// Works on a copy, because remEnemy removes from m_aggroHolders during the loop.
			AggroHolder[] holders = new AggroHolder[m_aggroHolders.Count];
			m_aggroHolders.CopyTo(holders);
			for (int i = 0; i < holders.Length; i++)
			{
				// Aggro drops by 0.01 per unit of distance. For example, an enemy 20 away loses
				// 0.2.
				float scaledDistance = Vector3.Distance(position, holders[i].Living.Position) / 10f;
				holders[i].AggroValue -= scaledDistance * 0.1f;
				if (holders[i].AggroValue < 0f)
				{
					remEnemy(holders[i]);
				}
			}
			calcTarget();
			debugLog();
		}
	}

	public void ReduceCurrentTargetByDistance(Vector3 position)
	{
		if (m_currentTarget != null)
		{
			float scaledDistance = Vector3.Distance(position, m_currentTarget.Living.Position) / 10f;
			m_currentTarget.AggroValue -= scaledDistance * 0.1f;
			if (m_currentTarget.AggroValue < 0f)
			{
				remEnemy(m_currentTarget);
			}
			else
			{
				calcTarget();
			}
			debugLog();
		}
	}

	public Player[] getPlayerList()
	{
		List<Player> list = new List<Player>();
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			if (aggroHolder.Living is Player item)
			{
				list.Add(item);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Links both mobs in both directions, but only this mob's friend list gains an entry.
	/// </summary>
	public void addFriend(Mob mob)
	{
		OnInternAggroRaised += mob.BrainAggro.aggroFromFriendRaised;
		mob.BrainAggro.OnInternAggroRaised += aggroFromFriendRaised;
		m_friendList.Add(mob);
	}

	/// <summary>
	/// True when the new target is farther than maxDistance from some friend and also farther from
	/// that friend than the current position, so roaming doesn't pull away from the group.
	/// </summary>
	public bool MovesAwayFromFriend(Vector3 position, Vector3 newTarget, float maxDistance)
	{
		foreach (Mob friend in m_friendList)
		{
			float newDistance = Vector3.Distance(newTarget, friend.Position);
			if (newDistance > maxDistance && Vector3.Distance(position, friend.Position) < newDistance)
			{
				return true;
			}
		}
		return false;
	}

	private void remAllFriends()
	{
		while (m_friendList.Count > 0)
		{
			remFriend(m_friendList[0]);
		}
	}

	private void remFriend(Mob mob)
	{
		OnInternAggroRaised -= mob.BrainAggro.aggroFromFriendRaised;
		mob.BrainAggro.OnInternAggroRaised -= aggroFromFriendRaised;
		m_friendList.Remove(mob);
	}

	private void aggroFromFriendRaised(Living liv, float value)
	{
		RaiseAggro(liv, CGlobals.AI_AGGRO_TRANSFER_FROM_FRIENDS * value, true);
	}

	private void addEnemy(Living liv, float value)
	{
		AggroHolder aggroHolder = new AggroHolder(liv, value);
		m_aggroHolders.Add(aggroHolder);
		updateTarget(aggroHolder);
		BaseManager<EventManager>.Instance.addListener(liv, EventManager.EConditionType.Final, EventManager.EEventType.RecoverEvent, OnEnemyGotHealed);
	}

	private void remEnemy(AggroHolder ah)
	{
		BaseManager<EventManager>.Instance.remListener(ah.Living, EventManager.EConditionType.Final, EventManager.EEventType.RecoverEvent, OnEnemyGotHealed);
		m_aggroHolders.Remove(ah);
		if (ah == m_currentTarget)
		{
			calcTarget();
		}
	}

	private void OnEnemyGotHealed(WorldEntity sender, BaseEvent be)
	{
		// Only health recovery counts, and the aggro gained grows with the amount healed.
		if (sender is Living liv && be is RecoverEvent { VitalType: EVitalType.Health } recoverEvent)
		{
			RaiseAggro(liv, CGlobals.AI_AGGRO_FACTOR_HEAL * (recoverEvent.FinalRecover / m_curDmgFactor));
		}
	}

	/// <summary>
	/// Rebuilds from scratch. With equal values the earliest holder in the list wins, because
	/// updateTarget only switches on a strictly greater value.
	/// </summary>
	private void calcTarget()
	{
		m_currentTarget = null;
		foreach (AggroHolder aggroHolder in m_aggroHolders)
		{
			updateTarget(aggroHolder);
		}
	}

	private void updateTarget(AggroHolder possibleTarget)
	{
		if (m_currentTarget == null || possibleTarget.AggroValue > m_currentTarget.AggroValue)
		{
			m_currentTarget = possibleTarget;
		}
	}
}
