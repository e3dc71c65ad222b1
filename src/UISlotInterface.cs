using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

/// <summary>
/// Basisklasse für Slot im Interface
/// </summary>
public class UISlotInterface : UISlotBase
{
    /// <summary>
    /// hülle für WIllNeed
    /// </summary>
    public GameObject NeedParent;
    /// <summary>
    /// hülle für einfache Gegenstandsmenge
    /// </summary>
    public GameObject AmountParent;
    /// <summary>
    /// Needed (crafting-requirements) Text
    /// </summary>
    public TextMeshProUGUI NeedText;
    /// <summary>
    /// Textanzeige der Gegenstandsmenge
    /// </summary>
    public TextMeshProUGUI AmountText;

    /// <summary>
    /// Dragging and dropping are both refused, so this slot only displays content. HoldObject does
    /// not come into play here.
    /// </summary>
    protected override bool HoldObject
    {
        get
        {
            return true; //Kreiert bei Slottausch eine Kopie
        }
    }

    protected override bool canBeDropped(UISlotObject obj)
    {
        return false;
    }

    protected override bool canBeDragged(UISlotObject obj)
    {
        return false; //das Interface ist statisch
    }

    /// <summary>
    /// No UIConnectSlotAction is added, so clicks reach only OnClick and OnClickEvent.
    /// </summary>
    protected override bool HasGenericClickAction
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// setzt den Slot auf "Needed-Modus"
    /// </summary>
    /// <param name="b"></param>
    public void setTextToNeed(bool b)
    {
        // Exactly one of the requirement and amount displays is active.
        this.NeedParent.SetActive(b);
        this.AmountParent.SetActive(!b);
    }
    /// <summary>
    /// setzt den Crafting-Text
    /// </summary>
    /// <param name="have"></param>
    /// <param name="need"></param>
    public void setNeededText(int have, int need)
    {
        // Placeholder 2 takes the colour: green once have reaches need, red otherwise. For
        // example, have 3 and need 5 give red.
        this.NeedText.text = CUtils.Format("<color=#{2}>{0:n0}</color> / {1:n0}", have, need, have >= need ? "00ff00" : "ff0000");
    }
    /// <summary>
    /// setzt den Mengen-Text
    /// </summary>
    /// <param name="amount"></param>
    public void setAmountText(Int32 amount)
    {
        // Amounts of 0 or 1 hide the container, but the text is still updated.
        this.AmountParent.SetActive((amount > 1));
        this.AmountText.text = CUtils.Format("{0:n0}", amount);
    }
}
