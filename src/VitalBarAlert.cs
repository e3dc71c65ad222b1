/*
 * Fades an alert CanvasGroup in as the sibling VitalBar's target fill drops through three
 * thresholds. Lower fills give stronger alpha. The shown alpha eases toward the chosen level
 * rather than snapping to it.
 */
using UnityEngine;

public class VitalBarAlert : MonoBehaviour {

	public bool ShowWhenDead;
	public CanvasGroup Canvas;

	public float MinTransitionBelow = 0.25f;
	public float MediumTransitionBelow = 0.15f;
	public float MaxTransitionBelow = 0.075f;

	public float TransitionSpeed = 0.1f;

	private float m_curAlpha;

	private VitalBar m_vitalBar;
	
	private void Awake() {
		m_vitalBar = GetComponent<VitalBar>();
		if( m_vitalBar==null ) {
			Debug.LogWarning( "VitalBarAlert not set up" );
			// Update would dereference m_vitalBar, so the component removes itself when there is
			// no VitalBar.
			Destroy( this );
		}
	}

	private void Update() {

		float alpha = 0;
		// Checks the lowest threshold first; with the defaults, a fill of 0.1 gives alpha 0.5.
		if( m_vitalBar.FillValue<=MaxTransitionBelow ) {
			alpha = 1f;
		}
		else if( m_vitalBar.FillValue<=MediumTransitionBelow ) {
			alpha = 0.5f;
		}
		else if( m_vitalBar.FillValue<=MinTransitionBelow ) {
			alpha = 0.25f;
		}

		if( !ShowWhenDead && alpha==1f ) {
			// hide the alert while the player is dead
			Player player = EntityManager.getCurrentPlayer();
			if( player.IsDead ) {
				alpha = 0f;
			}
		}

		if( m_curAlpha==alpha ) { return; } // no need to update

		float sign = Mathf.Sign( alpha-m_curAlpha );
		// With TransitionSpeed 0.1, going from 0 to full alpha takes ten seconds of game time.
		m_curAlpha += sign * TransitionSpeed * SGTimeManager.Instance.DeltaTime;

		// Snaps to the target when a step overshoots it.
		if( ( sign>0f && m_curAlpha>alpha ) || ( sign<0f && m_curAlpha<alpha ) ) {
			m_curAlpha = alpha;
		}

		Canvas.alpha = m_curAlpha;
	}
}
