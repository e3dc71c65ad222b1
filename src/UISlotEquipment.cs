using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Ausrüstungsslot, sorgt beim swappen für unequip und equip der Items
/// </summary>
public class UISlotEquipment : UISlotBase
{
    /// <summary>
    /// gibt den Slot an
    /// </summary>
    public EEquipmentSlot Slot;

    #region Slot Initialisierung

    protected override bool HoldObject
    {
        get
        {
            // HoldObject keeps the item here after a drag, and dropping it on a normal slot
            // creates a copy.
            return true; //Kreiert bei Slottausch eine Kopie
        }
    }

    #endregion

    #region Slot Methoden
    protected override bool canBeDropped(UISlotObject obj)
    {
        // Only items that are equipment for this slot and currently equippable are accepted.
        return obj.isEquipmentFor(this.Slot) && obj.isEquippable();
    }
    /// <summary>
    /// gibt die ID des Ausrüstungsgegenstandes an oder null wenn keine Ausrüstung
    /// da außerhalb eine Kopie ist.
    /// </summary>
    /// <returns></returns>
    public string getItemID()
    {
        return m_assignedObject != null ? m_assignedObject.getID() : null;
    }

    /// <summary>
    /// gibt, falls vorhanden, die Ausrüstung des Slots zurück ACHTUNG: ES IST EINE KOPIE VORHANDEN
    /// </summary>
    /// <returns></returns>
    public ItemEquipment getAsEquipment()
    {
        return m_assignedObject != null ? m_assignedObject.ObjectAsEquipment : null;
    }

    protected override void OnClick(PointerEventData.InputButton button)
    {
        // Only a right click unequips. The generic slot action still runs first in the base class.
        if (m_assignedObject == null || button != PointerEventData.InputButton.Right) return;

        m_assignedObject.moveEquipmentToBackpack(Slot);
    }
    #endregion
}
