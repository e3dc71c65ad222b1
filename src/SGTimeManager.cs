/*
 * Runs delayed callbacks from a table of 256 slots created in OnAwake and supplies scaled and
 * unscaled frame times. addTimedCall stores a call in a free slot and returns the slot index as
 * its id; each OnUpdate subtracts delta time from every active call and fires it once its timer
 * drops below zero. A fired slot is cleared unless the callback re-arms itself with setTimedCall
 * on CurrentID.
 */
using UnityEngine;
using System;

[Manager("Time Manager")]
public sealed class SGTimeManager : BaseManager<SGTimeManager>
{
	class TimedCall
	{
		Action m_call;
		float m_timer;
		bool m_unaffected;
		bool m_redo;

		public TimedCall(Action target, float time, bool unaffected)
		{
			m_call = target;
			m_timer = time;
			m_unaffected = unaffected;
		}

		public bool isFinished()
		{
			m_timer -= m_unaffected ? BaseManager<SGTimeManager>.Instance.UnaffectedDeltaTime : BaseManager<SGTimeManager>.Instance.DeltaTime;
			if (m_timer < 0)
			{
				// Cleared just before the call, so the slot is kept only if the callback itself
				// calls redo.
				m_redo = false;
				if (m_call != null)
					m_call();
				return !m_redo;
			}
			return false;
		}

		public void redo(float time)
		{
			m_redo = true;
			m_timer = time;
		}
	}

	TimedCall[] m_timedCalls;
	int m_lastID;
	public int CurrentID;

	private bool m_ingamePause;
	public bool IngamePause
	{
		get { return m_ingamePause; }
		set { m_ingamePause = value; }
	}

	private float m_timeScale = 1.0f;

	public float DeltaTime
	{
		// Capped at 0.2 s: a 0.5 s frame at scale 1 still advances timers by only 0.2.
		get { return Mathf.Min(UnityEngine.Time.deltaTime * m_timeScale, .2f); }
	}

	public float IngameDeltaTime
	{
		get
		{
			if (m_ingamePause)
				return 0.0f;
			else
				return UnityEngine.Time.deltaTime * m_timeScale;
		}
	}

	public float TimeScale
	{
		get { return m_timeScale; }
		set { m_timeScale = value; }
	}

	public float UnaffectedDeltaTime
	{
		get { return UnityEngine.Time.deltaTime; }
	}

	public SGTimeManager() { }

	public int addTimedCall(System.Action target, float time, bool unaffected = false)
	{
		if (target == null)
			return -1;
		// A negative delay runs the target at once and returns -1, leaving no id to cancel.
		if (time < 0)
		{
			target();
			return -1;
		}

		int count = 0;

		if (m_lastID >= m_timedCalls.Length)
			m_lastID = 0;
		// Searches round-robin from the slot after the last one handed out, so freed ids are not
		// reused straight away.
		while (m_timedCalls[m_lastID] != null && count < m_timedCalls.Length)
		{
			m_lastID++;
			count++;
			if (m_lastID >= m_timedCalls.Length)
				m_lastID = 0;
		}

		if (count >= m_timedCalls.Length)
		{
			Debug.LogError("Tried to add another timed call, but all slots are occupied :(");
			return -1;
		}

		TimedCall call = new TimedCall(target, time, unaffected);
		m_timedCalls[m_lastID] = call;
		return m_lastID++;
	}

	public void setTimedCall(int id, float time)
	{
		if (m_timedCalls[id] != null)
			m_timedCalls[id].redo(time);
	}

	public void remTimedCall(int id)
	{
		if (id < 0 || id >= m_timedCalls.Length)
			return;
		m_timedCalls[id] = null;
	}

	public override void OnAwake()
	{
		base.OnAwake();
		m_timedCalls = new TimedCall[256];
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		for (int i = 0; i < m_timedCalls.Length; i++)
		{
			if (m_timedCalls[i] == null)
				continue;

			// Set before each call so the callback can pass CurrentID to setTimedCall to re-arm
			// itself.
			CurrentID = i;
			if (m_timedCalls[i].isFinished())
				m_timedCalls[i] = null;
		}
	}
}
