/*
 * Drives a resource bar whose fill eases toward a target fraction instead of jumping. setValue
 * turns a current/max pair into the clamped target FillValue, and Update moves the displayed fill
 * toward it a little each frame. While the fill moves, a short countdown keeps two overlay images
 * brighter; after it runs out they fade back. Each frame the number text is rebuilt from the
 * stored raw values.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VitalBar : MonoBehaviour {

	public Image FillBar;
	public Image OverlayA, OverlayB;

	public TextMeshProUGUI TextNumbers;

	public string Prefix;


	public float FillSpeed = 0.2f;
	public float FadeTime = 0.2f;
	/// <summary>
	/// Seconds the overlays stay brightened after the fill last moved; counted down in Update using
	/// in-game time.
	/// </summary>
	public float LastMovementTime = 0.1f;

	private float m_currentFillValue;
	public float FillValue;

	private float m_currentValue;
	private float m_maxValue;

	private float m_width;


	private float m_widthOverlayA;
	private float m_fading;
	private float m_lastMove;


	private void Awake() {
		m_currentFillValue = 0f;
		m_width = FillBar.rectTransform.sizeDelta.x;
		m_widthOverlayA = OverlayA.rectTransform.sizeDelta.x;
		m_lastMove = 0f;
	}

	private void Update() {

		if( m_lastMove>0f ) {
			m_lastMove -= SGTimeManager.Instance.IngameDeltaTime;
		}

		if( m_currentFillValue!=FillValue ) {
			m_lastMove = LastMovementTime;
			// Steps at most FillSpeed per second of unscaled time without overshooting the target,
			// so with FillSpeed 0.2 a move from 0 to 1 takes five seconds.
			m_currentFillValue += Mathf.Sign( FillValue - m_currentFillValue ) * Mathf.Min( Mathf.Abs( FillValue - m_currentFillValue ), FillSpeed * SGTimeManager.Instance.UnaffectedDeltaTime );

			if( Mathf.Abs( FillValue - m_currentFillValue )<0.01f ) {
				m_currentFillValue = FillValue;
			}

			updatePositions();
		}

		updateOverlay();
		updateText();
	}

	private void updateOverlay() {
		if( m_lastMove<=0f && m_fading==0f ) { return; } // no need to update this
 
		// m_fading rises while the bar is moving and falls after, taking FadeTime seconds to cross
		// 0 to 1; the clamps below keep it in that range.
		m_fading += ( m_lastMove>0f ? 1f : -1f ) * ( 1f/FadeTime ) * SGTimeManager.Instance.UnaffectedDeltaTime;

		if( m_fading<0f ) { m_fading = 0f; }
		if( m_fading>1f ) { m_fading = 1f; }

		float nearFullDivider = 1f;
		// Above 94% the overlays fade out linearly, for example fill 0.97 gives a divider of 0.5
		// and a full bar hides them.
		if( m_currentFillValue>=0.94f ) {
			nearFullDivider = Mathf.Max( 0f, 1f - ( m_currentFillValue - 0.94f ) / 0.06f );
		}

		OverlayA.canvasRenderer.SetAlpha( ( 0.5f + 0.25f*m_fading ) * nearFullDivider );
		OverlayB.canvasRenderer.SetAlpha( ( 0.5f + 0.25f*m_fading ) * nearFullDivider );
	}

	public void setValue( float currentValue, float maxValue, bool instant ) {
		m_currentValue = currentValue;
		m_maxValue = maxValue;

		// A zero or negative max gives an empty bar; for example 30 of 120 gives a target of 0.25.
		float fillValue = m_maxValue>0f ? m_currentValue/m_maxValue : 0f;
		if( fillValue<0f ) { fillValue = 0f; }
		if( fillValue>1f ) { fillValue = 1f; }
		FillValue = fillValue;

		if( instant ) {
			m_lastMove = 0f;
			// A nonzero value keeps updateOverlay from returning early when the bar is idle, so
			// the overlay alpha is recalculated.
			m_fading = 0.01f; // slight hack to force that there can be a rerun
			m_currentFillValue = FillValue;

			updateOverlay();
			updatePositions();
		}
	}

	private void updatePositions() {

		FillBar.fillAmount = m_currentFillValue;

		if( OverlayA.enabled ) {
			// Moves OverlayA left with the fill edge: with a 200-wide bar at fill 0.25, x becomes
			// -150.
			OverlayA.rectTransform.anchoredPosition = new Vector2( -( 1f-m_currentFillValue )*m_width, OverlayA.rectTransform.anchoredPosition.y );
			OverlayA.rectTransform.sizeDelta = new Vector2( Mathf.Min( m_widthOverlayA, m_width*m_currentFillValue ), OverlayA.rectTransform.sizeDelta.y );
		}
	}

	private void updateText() {
		string text;
		if( m_maxValue>0f ) {
			if( isVitalBarNameShowing() ) {
				// Values are floored before formatting, so 29.9 shows as 29.
				text = string.Format( "{2:0}: {0:0}/{1:0}", Mathf.Floor( m_currentValue ), Mathf.Floor( m_maxValue ), Prefix );
			}
			else {
				text = string.Format( "{0:0}/{1:0}", Mathf.Floor( m_currentValue ), Mathf.Floor( m_maxValue ) );
			}
		}
		else {
			text = string.Empty;
		}

		// Assigns the text only when it differs.
		if( TextNumbers.text!=text ) {
			TextNumbers.text = text;
		}
	}


	public static void setVitalBarNameShowing( bool b ) {
		PlayerPrefs.SetInt( "ShowVitalBarNames", ( b ? 1 : 0 ) );
	}

	public static bool isVitalBarNameShowing() {
		// Names are shown unless the preference was stored as 0.
		return PlayerPrefs.GetInt( "ShowVitalBarNames", 1 )==1;
	}

}
