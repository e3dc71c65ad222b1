using UnityEngine;
using TMPro;

/// <summary>
/// Base of the tooltip builders: a subclass fills the tooltip through the Add* rows in
/// prepareTooltip. Each row is a child object holding its text.
/// </summary>
public class UITooltipCreaterBase : MonoBehaviour
{
    public class TwoColumnsRow
    {
        public TextMeshProUGUI LeftText;
        public TextMeshProUGUI RightText;
    }

    private RectTransform m_anchor;

    /// <summary>
    /// A new, empty tooltip object under the canvas; the caller adds the builder component.
    /// </summary>
    public static GameObject createTooltip(Canvas canvas)
    {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUITooltip("Tooltip"));
        if (canvas != null)
        {
            go.transform.SetParent(canvas.transform, false);
        }
        return go;
    }

    public virtual void prepareTooltip(CountedItem citem) { }
    public virtual void prepareTooltip(LivingSkill skill) { }
    public virtual void prepareTooltip(string header, string text) { }

    public void anchorToRect(RectTransform rect)
    {
        m_anchor = rect;
    }

    /// <summary>
    /// Places the tooltip at its anchor.
    /// </summary>
    public void InitPositionAndPivot()
    {
        if (m_anchor != null)
        {
            transform.position = m_anchor.position;
        }
    }

    public void Show()
    {
        Show(true);
    }

    /// <summary>
    /// initPosition false keeps the place set by an earlier InitPositionAndPivot.
    /// </summary>
    public void Show(bool initPosition)
    {
        if (initPosition)
        {
            InitPositionAndPivot();
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void DestroyMe()
    {
        Destroy(gameObject);
    }

    private TextMeshProUGUI addText(string text, Color color)
    {
        TextMeshProUGUI t = new GameObject("Row", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        t.transform.SetParent(transform, false);
        t.text = text;
        t.color = color;
        return t;
    }

    protected void AddTitle(string text, Color color) { addText(text, color); }
    protected void AddLine(string text, Color color) { addText(text, color); }
    protected void AddDescription(string text, Color color) { addText(text, color); }
    protected void AddArrowRow(string text, Color color) { addText("> " + text, color); }
    protected void AddBigText(string value, string label) { addText(value + " " + label, Color.white); }
    protected void AddSpacer() { AddSpacer(false, 6); }
    protected void AddSpacer(bool divider, int height) { addText(divider ? "----" : string.Empty, Color.white); }

    protected TwoColumnsRow AddTwoColumns(string left, string right)
    {
        return new TwoColumnsRow { LeftText = addText(left, Color.white), RightText = addText(right, Color.white) };
    }

    protected TwoColumnsRow AddCompareRow(string offensive, string defensive) { return AddTwoColumns(offensive, defensive); }
    protected TwoColumnsRow AddMoneyBar(string money, string right, bool showIcon) { return AddTwoColumns(money, right); }
}
