/*
 * Shows a localized talk prompt naming the F key and, while its container is active, toggles the
 * text on and off. The text is set in Start and again whenever the language changes. OnDestroy
 * removes the language handler.
 */
using UnityEngine;
using TMPro;

public class TalkingHint : MonoBehaviour
{
    public GameObject Container;

    public TextMeshProUGUI Text;

    public float ChangeSpeed = 1.0f;
    private float m_change = 1.0f;

    void Start()
    {
        BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged += OnLanguageChanged;
        OnLanguageChanged(SGLocalizationManager.Instance, null);
    }

    private void OnDestroy()
    {
        BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(object sender, System.EventArgs e)
    {
        Text.text = CUtils.Format(UIManager.GetLngInterface("TalkingHint"), KeyCode.F.ToString());
    }

    void Update()
    {
        if (!Container.activeSelf) return;

        // With ChangeSpeed 1, the text toggles about once per second of in-game time.
        m_change += ChangeSpeed * SGTimeManager.Instance.IngameDeltaTime;
        if(m_change > 1.0f)
        {
            m_change = 0.0f;
            Text.enabled = !Text.enabled;
        }
    }
}
