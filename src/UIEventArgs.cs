/*
 * Event argument types for UI: the slot object of an assign event, the pointer button of a click,
 * and the target slot of a swap.
 */
using System;
using UnityEngine.EventSystems;

public class UIAssignEventArgs : EventArgs    // Event data
{
    public UISlotObject SlotObject;

    public UIAssignEventArgs(UISlotObject slotObject) { SlotObject = slotObject; }
}

public class UIClickEventArgs : EventArgs
{
    public PointerEventData.InputButton Button;

    public UIClickEventArgs(PointerEventData.InputButton button) 
    { 
        Button = button;
    }
}

public class UISlotSwapEventArgs : EventArgs
{
    /// <summary>
    /// Has no constructor, so To must be set after creation.
    /// </summary>
    public UISlotBase To;
}
