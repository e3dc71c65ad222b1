/*
 * Dresses a character with equipment models and manages its floating name label. Init builds one
 * VisualSlot per child EquipmentMarker. UpdateVisualSlots clears every slot, then instantiates a
 * prefab for each slot whose token data fits the slot's class, weapon and offhand filters, and
 * then raises OnVisualChange. Style queries and getVisualObject read the slots in the order the
 * markers were found.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

public class LivingCustomization : MonoBehaviour {

    public TextMeshPro TextName;

    public EventHandler OnVisualChange;

    protected List<VisualSlot> myVisualSlotList;
    protected VisualEquipmentToken myVisualGroup;

    protected string myName;
    protected bool myShowName = true;
    
    public EWeaponType getMainhandStyleType() {
        // Returns the first occupied slot that has a weapon type, or None when no slot qualifies.
        foreach(VisualSlot slot in myVisualSlotList) {
            if (slot.VisualObject == null) continue;
            if (slot.WeaponType == EWeaponType.None) continue;

            return slot.WeaponType;
        }
        return EWeaponType.None;
    }

    public EOffhandType getOffhandStyleType() {
        foreach (VisualSlot slot in myVisualSlotList) {
            if (slot.VisualObject == null) continue;
            if (slot.OffhandType == EOffhandType.None) continue;

            return slot.OffhandType;
        }
        return EOffhandType.None;
    }

    public void Init() {
        // Calling Init again removes the previously spawned objects before the list is rebuilt.
        if (myVisualSlotList == null) {
            myVisualSlotList = new List<VisualSlot>();
        } else {
            resetVisualSlots();
        }

        myVisualSlotList.Clear();

        // Find visual slots
        foreach (EquipmentMarker marker in GetComponentsInChildren<EquipmentMarker>()) {
            myVisualSlotList.Add(new VisualSlot(marker.transform, marker.VisualSlot, marker.EquipmentClass, marker.WeaponType, marker.OffhandType, marker.UnequippedObject));
        }
        OnInit();
    }

    protected virtual void OnInit() { }

    public void DeInit() {
        resetVisualSlots();

        OnDeInit();
    }

    protected virtual void OnDeInit() { }

    public void SetShowName(bool b) {
        myShowName = b;
        // Hiding blanks the label. Showing restores the name only when it is non-empty and differs
        // from the current text.
        if (TextName != null && !myShowName) {
            TextName.text = string.Empty;
        } else if(TextName != null && !string.IsNullOrEmpty(myName) && myShowName && TextName.text != myName) {
            TextName.text = myName;
        }
    }

    public void SetName(string name) {
        myName = name;
        SetShowName(myShowName);
    }

    public virtual void UpdateVisualSlots(VisualEquipmentToken group) {
        myVisualGroup = group;

        //init
        if (myVisualSlotList == null || myVisualSlotList.Count == 0)
            Init();

        // Update visual slots
        foreach (VisualSlot slot in myVisualSlotList) {
            VisualEquipmentData data = myVisualGroup.getEquipmentData(slot.Slot);
            // Clearing first means a slot with no data, or with mismatched data, ends up empty.
            slot.removeVisualObject();
            if (data == null) continue;
            // A None filter on a slot accepts any data; any other filter value must match the
            // data's value exactly.
            if (slot.EquipmentClass != EEquipmentClass.None && slot.EquipmentClass != data.EquipmentClass) continue;
            if (slot.WeaponType != EWeaponType.None && slot.WeaponType != data.WeaponType) continue;
            if (slot.OffhandType != EOffhandType.None && slot.OffhandType != data.OffhandType) continue;

            // Each slot receives its own instantiated copy of the prefab.
            slot.setVisualObject(Instantiate(getPrefab(slot.Slot, data.ID)));
        }
        // Subscribers receive null event args.
        if (OnVisualChange != null) OnVisualChange(this, null);
    }

    private void resetVisualSlots() {
        foreach (VisualSlot slot in myVisualSlotList) {
            slot.removeVisualObject();
        }
        myVisualSlotList.Clear();
    }

    private GameObject getPrefab(EEquipmentSlot slot, string id) {
        // Find item
        GameObject obj = BaseManager<SGDataManager>.Instance.LoadPrefabEquipment(id, slot);

        // Item not found
        if (obj == null) {
            // Falls back to the generic "_Unknown" prefab when no equipment prefab exists for this
            // ID and slot.
            obj = BaseManager<SGDataManager>.Instance.LoadPrefabItemGeneric("_Unknown");
        }
        return obj;
    }

    public GameObject getVisualObject(EEquipmentSlot slot) {
        // Returns the first slot with this slot type, and null when none matches.
        foreach(VisualSlot s in myVisualSlotList) {
            if (s.Slot == slot) return s.VisualObject;
        }
        return null;
    }
}
