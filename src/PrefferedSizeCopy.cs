/*
 * Acts as a layout element whose preferred size is copied from another RectTransform's preferred
 * size. The copied value is multiplied by that transform's local scale and shifted by a per-axis
 * offset. This lets a layout group size this element after separate content.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[ExecuteInEditMode]
public class PrefferedSizeCopy : UIBehaviour, ILayoutElement
{
    public RectTransform TargetContent;

    public bool HorizontalOverride = false;
    public bool VerticalOverride = false;

    public float HorizontalOffset = 0;
    public float VerticalOffset = 0;

    private float m_prefWidth;
    private float m_prefHeight;

    public void CalculateLayoutInputHorizontal()
    {
        // Without the override or a target, the value is HorizontalOffset - 1, which is -1 (no
        // preference) only when the offset is zero. With a target preferred width of 200, scale
        // 0.5 and offset 10, the result is 110.
        m_prefWidth = HorizontalOffset + ((HorizontalOverride && TargetContent != null) ? LayoutUtility.GetPreferredSize(TargetContent, (int)RectTransform.Axis.Horizontal) * TargetContent.localScale.x : -1.0f);
    }

    public void CalculateLayoutInputVertical()
    {
        m_prefHeight = VerticalOffset + ((VerticalOverride && TargetContent != null) ? LayoutUtility.GetPreferredSize(TargetContent, (int)RectTransform.Axis.Vertical) * TargetContent.localScale.y : -1.0f);
    }

    #region ILayoutElement Interface
    public int layoutPriority { get { return 0; } }

    public float minHeight { get { return -1; } }

    public float minWidth { get { return -1; } }

    public float flexibleHeight { get { return -1; } }

    public float flexibleWidth { get { return -1; } }

    public float preferredHeight { get { return m_prefHeight; } }

    public float preferredWidth { get { return m_prefWidth; } }

    #endregion
}
