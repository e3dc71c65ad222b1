using TMPro;
using UnityEngine.EventSystems;

// This mono behaviour will be added over code onto each slot of the shop window left side (not backpack / inventory).
public class UISlotShop : UISlotInventory
{
    /// <summary>
    /// Shop slots keep their object but refuse drags and drops, so items stay in place.
    /// </summary>
    protected override bool HoldObject { get { return true; } }

	protected override bool canBeDropped(UISlotObject obj)
	{
		return false;
	}

    protected override bool canBeDragged(UISlotObject obj)
    {
        return false;
    }

    /// <summary>
    /// Hides the base method rather than overriding it; base calls still use the base version.
    /// </summary>
    private void updateAmount()
    {
        AmountContainer.SetActive(m_assignedObject != null && Amount > 1);
        TextAmount.text = Amount.ToString();
    }

    protected override void OnAssign()
    {
        // Unlike the base, the slot index is not passed, since shop stock is not a backpack slot.
        updateAmount();
    }

	protected override void OnUnassign()
	{
        updateAmount();
    }

    /// <summary>
    /// Clicks do nothing, so shop items cannot be sold, dropped or destroyed.
    /// </summary>
    protected override void OnClick(PointerEventData.InputButton button)
    {
    }
}
