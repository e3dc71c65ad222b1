using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Das spezielle UI für einfache Ausrüstung slots
/// </summary>
public class UISlotEquipmentReceiver : UIBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// das Hinweis Label
    /// </summary>
    public Graphic HintText;
    /// <summary>
    /// Hard wired reference
    /// </summary>
    public Transform SlotContainer;
    /// <summary>
    /// zeit fürs ein und ausblenden des HintTexts
    /// </summary>
    public float FadeTime;
    /// <summary>
    /// Listet die Slots anhand des Equipment Slots auf
    /// </summary>
    private Dictionary<EEquipmentSlot,UISlotEquipment> m_SlotList;
    /// <summary>
    /// gibt an ob der HintText aktiv ist
    /// </summary>
    private Boolean m_hintIsVisible;
    /// <summary>
    /// wird ganz am Anfang aufgerufen
    /// </summary>
    protected override void Start()
    {
        base.Start();
        this.m_SlotList = new Dictionary<EEquipmentSlot, UISlotEquipment>();
        // Slots are collected once. Two slots with the same EEquipmentSlot make Dictionary.Add
        // throw.
        UISlotEquipment[] kids = this.SlotContainer.GetComponentsInChildren<UISlotEquipment>();
        foreach (UISlotEquipment slot in kids)
        {
            this.m_SlotList.Add(slot.Slot, slot);
        }
        // The hint starts hidden, which matches m_hintIsVisible being false.
        HintText.canvasRenderer.SetAlpha(0f);
    }

    /// <summary>
    /// schaltet hintText sichtbarkeit
    /// </summary>
    /// <param name="b"></param>
    public void showHint(Boolean b)
    {
        // Repeated calls with the same state do not restart the fade.
        if (this.m_hintIsVisible == b) return;
        this.m_hintIsVisible = b;
        this.HintText.CrossFadeAlpha(this.m_hintIsVisible ? 1 : 0, this.FadeTime, true);
    }

    /// <summary>
    /// bei "onbeginhover" ausgelöst
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The hint appears only while an equipment item is being dragged from a slot.
        if (this.HintText == null || !eventData.dragging) return;
        UISlotBase slot = this.getSlot(eventData);
        if (slot == null) return;
        UISlotObject slotObj = UISlotBase.getSlotObject(slot);
        if (slotObj == null || !slotObj.IsEquipment) return;

        this.showHint(true);
    }
    /// <summary>
    /// beim Verlassen des Bereichs ausgelöst
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (this.HintText == null) return;
        
        this.showHint(false);
    }

    /// <summary>
    /// Sobald in den Bereich reingedropped wird, wird der korrekte Slot rausgesucht und dann der ondrop des Slots aufgerufen
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerPress == null) return;

        UISlotBase slot = this.getSlot(eventData); 
        if (slot == null) return;

        UISlotObject slotObj = UISlotBase.getSlotObject(slot);
        if (slotObj == null) return;
        ItemEquipment equip = slotObj.ObjectAsEquipment;
        if (equip == null) return; //keine Ausrüstung!

        UISlotEquipment equipSlot;
        // Equipment whose slot type has no matching child slot is ignored.
        if (!this.m_SlotList.TryGetValue(equip.Slot, out equipSlot) || equipSlot == null) return;

        // The same eventData is forwarded, so the equipment slot applies its own drop checks and
        // finds the source slot again.
        equipSlot.OnDrop(eventData);

        this.showHint(false);
    }

    /// <summary>
    /// hilfsmethode für Zugriff von gedraggtem Slot
    /// </summary>
    /// <param name="eventData"></param>
    /// <returns></returns>
    private UISlotBase getSlot(PointerEventData eventData)
    {
        return eventData.pointerPress != null ? eventData.pointerPress.GetComponent<UISlotBase>() : null;
    }
}
