/*
 * Runs one named sky at a time: each cycle value maps to a child object of the same name, whose
 * sky controller becomes active. World time and the controller's timeline are synced both ways.
 * World time is pushed into the controller when a cycle starts, then read back each frame and
 * advanced by in-game delta time. All children start hidden, so nothing drives the clock until
 * ChangeCycle is called.
 */
using System;
using UnityEngine;

public class DayNightCycle : MonoBehaviour
{
	public static DayNightCycle Instance;

	EDayNightCycles m_curCycle;

	AzureSkyController m_Controller;
	/// <summary>
	/// Only stored and exposed here; nothing in this class scales time by it.
	/// </summary>
	float m_cycleSpeed;
	public float CycleSpeed {
		get {
			return m_cycleSpeed;
		}
	}

	private Transform m_transform;

	public void Awake() {
		Instance = this;
		m_transform = transform;
		m_cycleSpeed = 1;
	}

	public void Start() {
		m_curCycle = EDayNightCycles.None;

		for ( int i = 0; i < m_transform.childCount; i++ ) {
			m_transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	public void Update() {
		updateTime();
	}

	void updateTime() {
		if ( m_Controller == null ) {
			return;
		}

		TalDoriaWorldGen.setWorldTime(m_Controller.Azure_Timeline);
		TalDoriaWorldGen.addWorldSeconds(BaseManager<SGTimeManager>.Instance.IngameDeltaTime);
	}

	public void ChangeCycle(  EDayNightCycles cycle  ) {
		// Reads the outgoing controller's timeline into world time first, so the new cycle starts
		// from the same hour.
		updateTime();
		inactivateCycle(m_curCycle);
		activateCycle(cycle);
		m_curCycle = cycle;
	}

	void activateCycle(EDayNightCycles cycle) {
		if ( cycle == EDayNightCycles.None ) {
			return;
		}
		Transform child = FindChild(m_transform, cycle.ToString());
		if ( child == null ) {
			Debug.LogError("Could not find '" + cycle + "' cycle!");
			return;
		}
		m_Controller = child.GetComponent<AzureSkyController>();
		if ( m_Controller == null ) {
			Debug.LogError("Could not find '" + cycle + "' controller!");
			return;
		}
		m_Controller.Azure_Timeline = TalDoriaWorldGen.WorldTime;
		m_Controller.gameObject.SetActive(true);
	}

	void inactivateCycle(EDayNightCycles cycle) {
		if ( cycle == EDayNightCycles.None || m_Controller == null ) {
			return;
		}
		m_Controller.gameObject.SetActive(false);
		m_Controller = null;
	}

	Transform FindChild(Transform t, string s) {
		for ( int i = 0; i < t.childCount; i++ ) {
			if ( t.GetChild(i).name == s ) {
				return t.GetChild(i);
			}
		}
		return null;
	}

	public Transform GetSunshaftGO() {
		if ( m_Controller == null ) {
			return null;
		}
		// Expects a direct child named SunLight that has at least one child of its own; otherwise
		// the chained call fails.
		return FindChild(m_Controller.transform, "SunLight").GetChild(0);
	}

	public Transform GetMoonshaftGO() {
		if ( m_Controller == null ) {
			return null;
		}
		return FindChild(m_Controller.transform, "MoonLight").GetChild(0);
	}

	public float GetPersonalLightValue() {
		if ( m_Controller == null ) {
			return 0;
		}
		return m_Controller.AzureGetCurveOutput(0,0);
	}

	public float getTime() {
		return TalDoriaWorldGen.WorldTime;
	}

	public void setTime(int h, int m) {
		// Adds the minutes as a fraction of an hour: 6 and 30 give 6.5, which updateTime then
		// copies into world time.
		setTime(h + m / 60f);
		updateTime();
	}

	public void setTime(float time) {
		if ( m_Controller == null ) {
			return;
		}
		m_Controller.Azure_Timeline = time;
	}

	public string getTimeAsString() {
		int h = (int)TalDoriaWorldGen.WorldTime;
		// Splits the fractional hours: 13.75 gives 13 and 45. The fixed calendar day only carries
		// these values to the time formatter.
		int m = (int)( ( TalDoriaWorldGen.WorldTime - h ) * 60 );

		return CUtils.FormatDateTime("t", new DateTime(2018, 1, 1, h, m, 0));
	}

	public void setCycleSpeed(float factor) {
		m_cycleSpeed = factor;
	}
}
