using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One buff in the buff bar: icon, stack count, remaining duration, positive/negative frame and
/// tooltip.
/// </summary>
public class UIBuffSlot : MonoBehaviour
{
    public Image Icon;
    public Image Frame;
    public Image DurationFill;
    public TextMeshProUGUI StackText;
    public UITooltipDisplay Tooltip;

    public Color PositiveColor = Color.green;
    public Color NegativeColor = Color.red;

    /// <summary>
    /// A single stack shows no number.
    /// </summary>
    public void setStackAmounts(int stacks)
    {
        StackText.text = stacks > 1 ? stacks.ToString() : string.Empty;
    }

    /// <summary>
    /// A duration of 0 or less means unlimited, shown as a full bar.
    /// </summary>
    public void setDuration(float duration, float remainingTime)
    {
        DurationFill.fillAmount = duration > 0f ? remainingTime / duration : 1f;
    }

    public void setPositive(bool positive)
    {
        Frame.color = positive ? PositiveColor : NegativeColor;
    }

    public void setTooltip(string header, string text)
    {
        Tooltip.HeaderIsKey = false;
        Tooltip.Header = header;
        Tooltip.TextIsKey = false;
        Tooltip.Text = text;
    }

    public static UIBuffSlot create()
    {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("BuffSlot"));
        return go.GetComponent<UIBuffSlot>();
    }
}
