/*
 * Runs a child particle system in two modes. Init counts toward an end value at a fixed rate,
 * reporting the rounded value each frame and calling Finished on arrival. ShowParticle only plays
 * the particles for a given time.
 */
using System;
using UnityEngine;

public class TweenNumberWithParticles : MonoBehaviour
{
	public Action Finished;
	public Action<int> UpdatedValue;

	ParticleSystem m_particles;

	private bool m_timing;
	private bool m_started;
	private float m_curValue;
	private float m_changePerSecond;
	private float m_endValue = 1000;

	public void Start() {
		m_particles = GetComponentInChildren<ParticleSystem>();
		if ( m_particles == null ) {
			Destroy(this);
			return;
		}
		m_particles.Stop();
	}

	public void Init(int start, int end, float seconds) {
		m_timing = false;
		m_endValue = end;
		m_started = true;
		if ( seconds > 0 ) {
			m_curValue = start;
			// Start 0 and end 100 over 2 seconds give 50 per second; seconds of 0 or less jump
			// straight to end.
			m_changePerSecond = ( end - start ) / seconds;
			m_particles.Play();
		} else {
			m_curValue = end;
			m_endValue = end;
		}
	}

	public void ShowParticle( float time) {
		m_particles.Play();
		m_started = true;
		m_timing = true;
		m_curValue = time;
	}

	public void setText(string text) {
	}

	public void Update() {
		if ( !m_started ) {
			return;
		}
		if ( m_timing ) {
			m_curValue -= BaseManager<SGTimeManager>.Instance.DeltaTime;
			if ( m_curValue < 0 ) {
				m_started = false;
				m_particles.Stop();
				m_curValue = 0;
				m_timing = false;
			}
		} else {
			m_curValue += m_changePerSecond * BaseManager<SGTimeManager>.Instance.DeltaTime;
			if ( m_curValue >= m_endValue ) {
				m_curValue = m_endValue;
				m_started = false;
				m_particles.Stop();
				if ( Finished != null ) {
					Finished();
				}
			}

			int toShow = Mathf.RoundToInt(m_curValue);
			if ( UpdatedValue != null ) {
				UpdatedValue(toShow);
			}
		}
	}

	public void speedUp() {
		// In timer mode the next Update stops the particles; in count mode it reports end and
		// finishes.
		m_curValue = m_timing?0:m_endValue;
	}
}
