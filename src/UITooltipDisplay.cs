using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a text-only tooltip (header and text, each a localization key or plain text) while the
/// pointer is over the element.
/// </summary>
public class UITooltipDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string Header;
    public bool HeaderIsKey = true;
    public string Text;
    public bool TextIsKey = true;

    private UITooltipCreaterBase m_tooltip;

    public void OnPointerEnter(PointerEventData eventData) { OnTooltip(true); }
    public void OnPointerExit(PointerEventData eventData) { OnTooltip(false); }

    public void OnTooltip(bool show)
    {
        if (m_tooltip != null)
        {
            m_tooltip.DestroyMe();
            m_tooltip = null;
        }
        if (!show)
            return;

        UITooltipCreaterTextOnly tooltip = UITooltipCreaterBase.createTooltip(GetComponentInParent<Canvas>()).AddComponent<UITooltipCreaterTextOnly>();
        tooltip.prepareTooltip(HeaderIsKey ? UIManager.GetLngInterface(Header) : Header, TextIsKey ? UIManager.GetLngInterface(Text) : Text);
        tooltip.anchorToRect(transform as RectTransform);
        tooltip.Show();
        m_tooltip = tooltip;
    }
}
