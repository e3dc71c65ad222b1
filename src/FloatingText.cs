/*
 * Moves its transform by MoveSpeed each frame while an alpha value goes through three phases. It
 * rises over FadeTime, holds for StayTime, then falls over FadeTime, after which the whole game
 * object is destroyed.
 */
using UnityEngine;

public class FloatingText : MonoBehaviour
{
	public float FadeTime = 1;
	public float StayTime = 3;
	public Vector2 MoveSpeed;

	private Transform m_myTransform;
	private float m_WaitTimer;
	private bool m_fadeOut;
	private float m_alpha;
	private float m_alphaDiff;

	public void Awake() {
		m_myTransform = transform;
		m_fadeOut = false;
		m_WaitTimer = 0;
		m_alpha = 0;
		// The fade rate per second is fixed here at Awake: FadeTime 0.5 gives 2, so each fade
		// takes half a second, and later FadeTime changes are not seen.
		m_alphaDiff = 1f / FadeTime;
	}

	public void setValues(Vector2 speed, string text) {
		MoveSpeed = speed;
	}

	// Update is called once per frame
	public void Update() {
		m_myTransform.localPosition = new Vector3(m_myTransform.localPosition.x + (MoveSpeed.x * BaseManager<SGTimeManager>.Instance.DeltaTime),
			m_myTransform.localPosition.y + (MoveSpeed.y * BaseManager<SGTimeManager>.Instance.DeltaTime), m_myTransform.localPosition.z);

		if ( !m_fadeOut && m_WaitTimer <= 0 ) {
			m_alpha += ( m_alphaDiff ) * BaseManager<SGTimeManager>.Instance.DeltaTime;
			if ( m_alpha > 1 ) {
				m_WaitTimer = StayTime;
				m_alpha = 1;
				m_fadeOut = true;
			}
		} else if ( m_fadeOut && m_WaitTimer <= 0 ) {

			m_alpha -= ( m_alphaDiff ) * BaseManager<SGTimeManager>.Instance.DeltaTime;
			if ( m_alpha < 0 ) {
				Destroy(this.gameObject);
			}
		} else {
			m_WaitTimer -= BaseManager<SGTimeManager>.Instance.DeltaTime;
		}
	}
}
