/*
 * Reports the preferred size of a legacy UI Text on the same GameObject, multiplied by this
 * transform's local scale, so layout groups can size scaled text. Each axis takes part only when
 * its override flag is set. Otherwise the axis reports -1, which Unity layout treats as no
 * preference.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[ExecuteInEditMode]
public class PrefferedTextSize : UIBehaviour, ILayoutElement
{
    public bool HorizontalOverride = false;
    public bool VerticalOverride = false;

    private RectTransform m_myTransform;
    private Text m_myText;

    private float m_prefWidth;
    private float m_prefHeight;

    protected override void Awake()
    {
        base.Awake();
        m_myTransform = transform as RectTransform;
        m_myText = gameObject.GetComponent<Text>();
    }

    public void CalculateLayoutInputHorizontal()
    {
        m_prefWidth = (HorizontalOverride && m_myText != null ? m_myText.preferredWidth * m_myTransform.localScale.x : -1.0f);
    }

    public void CalculateLayoutInputVertical()
    {
        m_prefHeight = (VerticalOverride && m_myText != null ? m_myText.preferredHeight * m_myTransform.localScale.y : -1.0f);
    }

    #region ILayoutElement Interface
    /// <summary>
    /// Priority 1 outranks the Text component's own layout values, which use priority 0.
    /// </summary>
    public int layoutPriority { get { return 1; } }

    public float minHeight { get { return -1; } }

    public float minWidth { get { return -1; } }

    public float flexibleHeight { get { return -1; } }

    public float flexibleWidth { get { return -1; } }

    public float preferredHeight { get { return m_prefHeight; } }

    public float preferredWidth { get { return m_prefWidth; } }

    #endregion
}
