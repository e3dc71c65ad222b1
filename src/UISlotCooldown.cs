using UnityEngine.UI;
using UnityEngine;

using TMPro;

public class UISlotCooldown : MonoBehaviour
{
    /// <summary>
    /// Cycle: None, Cooldown on set, BlinkOn on expiry or tryBlink, BlinkOff after peak alpha, then
    /// None.
    /// </summary>
    private enum State
    {
        None,
        Cooldown,
        BlinkOn,
        BlinkOff
    }

    /// <summary>
    /// Hintergrund der SlotCooldown 
    /// </summary>
    public Image BG;
    /// <summary>
    /// Overlay wird der Cooldown angezeigt (schalter Block mit durchsichtigem mittelteil)
    /// </summary>
    public Image Overlay;
    /// <summary>
    /// Overlay für das Blinken
    /// </summary>
    public Image Light;
    /// <summary>
    /// Der timer der die zeit zum Cooldownende ausgibt
    /// </summary>
    public TextMeshProUGUI Timer;

    /// <summary>
    /// die transform des overlays
    /// </summary>
    private RectTransform m_overlayTransform;

    // Status der Anzeige
    private State m_myState;
    /// <summary>
    /// die verbleibende Zeit
    /// </summary>
    private float m_remTime;
    /// <summary>
    /// die gesammte Zeit
    /// </summary>
    private float m_maxTime;
    /// <summary>
    /// alpha wert für das überblenden
    /// </summary>
    private float m_alpha;
    /// <summary>
    /// yOffset des Overlays
    /// </summary>
    public float OverlayYOffset = -48;
    /// <summary>
    /// Zeit zwischen blendung hoch und runter
    /// </summary>
    public float BlinkTime = 1;
    /// <summary>
    /// max alpha für die Blendung
    /// </summary>
    public float MaxAlpha = 0.5f;

    //Initialisierung
    private void Start()
    {
        this.m_overlayTransform = this.Overlay.rectTransform;

        // Colours stay white; visibility is controlled only through canvasRenderer alpha.
        this.BG.color = Color.white;
        this.Overlay.color = Color.white;
        this.Light.color = Color.white;

        this.updateObjects(true);
    }

    //Main loop
    private void Update()
    {
        this.checkStates();
    }

    /// <summary>
    /// setzt den SlotCooldown auf einen Cooldown
    /// </summary>
    /// <param name="remTime"></param>
    /// <param name="maxTime"></param>
    public void setCooldown(float remTime, float maxTime)
    {
        // maxTime must be non-zero, because the display divides remTime by it.
        this.m_myState = State.Cooldown;
        this.m_maxTime = maxTime;
        this.m_remTime = remTime;
        this.updateObjects(true);
    }

    /// <summary>
    /// setzt den SlotCooldown auf "None" zurück
    /// <param name="blink">wenn true dann blinkt der Overlay kurz</param>
    /// </summary>
    public void resetCooldown(bool blink)
    {
        // A reset blinks only if something was active or a blink is already rising.
        // resetCooldown(true) while in None stays None.
        this.m_myState = (this.m_myState == State.BlinkOn || (blink && this.m_myState != State.None)) ? State.BlinkOn : State.None;
        this.m_remTime = 0;
        this.m_alpha = 0;
        this.updateObjects(true);
    }

    /// <summary>
    /// lässt den Overlay blinken falls kein Cooldown aktiv ist
    /// </summary>
    public void tryBlink()
    {
        //falls ein cooldown vorhanden ist, die rote warnung nicht überbelenden
        if (this.m_myState == State.Cooldown) return;

        // A blink restarts from alpha 0, even in the middle of a blink.
        this.m_myState = State.BlinkOn;
        this.m_remTime = 0;
        this.m_alpha = 0;
        this.updateObjects(true);
    }

    /// <summary>
    /// prüft den aktuellen Status und aktualisiert die Anzeige entsprechend
    /// </summary>
    private void checkStates()
    {
        switch (this.m_myState)
        {
            case State.Cooldown:
                // The cooldown counts down with IngameDeltaTime, while blinking uses
                // UnaffectedDeltaTime.
                this.m_remTime -= SGTimeManager.Instance.IngameDeltaTime;

                //Cooldown abgelaufen, zurücksetzen
                if (this.m_remTime < 0)
                {
                    this.resetCooldown(true);
                    break;
                }

                //zusätzliche Aktionen
                this.updateObjects(false);
                break;
            case State.BlinkOn:
                // The rate makes the rise and the fall each take BlinkTime/2. With BlinkTime 1 and
                // MaxAlpha 0.5, alpha grows by 0.5 per second and peaks after 0.5 s.
                this.m_alpha += 2 / this.BlinkTime * this.MaxAlpha * SGTimeManager.Instance.UnaffectedDeltaTime;

                //blink on abgeschlossen zur blink off phase wechseln
                if (this.m_alpha > this.MaxAlpha)
                {
                    this.m_alpha = this.MaxAlpha;
                    this.m_myState = State.BlinkOff;
                }

                this.updateObjects(this.m_alpha == 1);
                break;
            case State.BlinkOff:
                this.m_alpha -= 2 / this.BlinkTime * this.MaxAlpha * SGTimeManager.Instance.UnaffectedDeltaTime;

                //blink off fertig deaktivieren
                if (this.m_alpha < 0)
                {
                    this.m_alpha = 0;
                    this.m_myState = State.None;
                }

                // Alpha is exactly 0 only after the clamp, so the change to None also hides Light.
                this.updateObjects(this.m_alpha == 0);
                break;
        }
    }

    /// <summary>
    /// setzt die anzeige der Objekte anhand des Status
    /// </summary>
    /// <param name="changedState">gibt an ob sich der Status verändert hat (aktiviert/deaktiviert die anzeigen)</param>
    private void updateObjects(bool changedState)
    {
        if (changedState)
        {
            // BG, Overlay and Timer are visible only during Cooldown. During a blink, Light alpha
            // is set by the switch below.
            this.BG.canvasRenderer.SetAlpha(this.m_myState == State.Cooldown ? 1f : 0f);
            this.Overlay.canvasRenderer.SetAlpha(this.m_myState == State.Cooldown ? 1f : 0f);
            this.Timer.canvasRenderer.SetAlpha(this.m_myState == State.Cooldown ? 1f : 0f);
            if (this.m_myState == State.Cooldown || this.m_myState == State.None)
            {
                this.Light.canvasRenderer.SetAlpha(0f);
            }
        }

        switch (this.m_myState)
        {
            case State.Cooldown:
                // n is the remaining fraction. With 3 of 12 s left, n is 0.25, fill is 0.25 and
                // overlay y is 0.75 × -48 = -36.
                float n = this.m_remTime / this.m_maxTime;
                this.BG.fillAmount = n;

                if (this.m_overlayTransform != null)
                {
                    this.m_overlayTransform.anchoredPosition = new Vector2(this.m_overlayTransform.anchoredPosition.x, (1 - n) * this.OverlayYOffset);
                }

                // This rounds up, so 2.1 s shows 3 and 0.4 s shows 1.
                this.Timer.text = Mathf.CeilToInt(this.m_remTime).ToString();
                break;
            case State.BlinkOn:
            case State.BlinkOff:
                this.Light.canvasRenderer.SetAlpha(this.m_alpha);
                break;
        }
    }
}
