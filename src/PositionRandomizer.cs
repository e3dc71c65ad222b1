/*
 * Wanders around its starting local position: every ChangeTime seconds it picks a random target
 * within MaxRadius and eases toward it.
 */
using System;
using UnityEngine;

public class PositionRandomizer : MonoBehaviour
{
	public float MaxRadius = 1;
	public float ChangeTime = 1;

	private Vector3 m_Location;
	private Vector3 m_Target;
	private float m_Time;
	private Transform m_transform;

	void Start() {
		m_transform = transform;
		m_Location = m_transform.localPosition;
	}

	// Update is called once per frame
	void Update() {
		m_Time -= Time.deltaTime;
		if ( m_Time < 0 ) {
			m_Time = ChangeTime;
			m_Target = m_Location + UnityEngine.Random.insideUnitSphere * MaxRadius;
		}

		// ChangeTime 1 at 60 frames per second gives an interpolation fraction near 0.017 per
		// frame.
		m_transform.localPosition = Vector3.Slerp(m_transform.localPosition, m_Target, (1f / ChangeTime) * Time.deltaTime);
	}
}
