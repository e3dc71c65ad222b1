/*
 * Shows the player's value for HelperAttribute as text, refreshing when buffs change, when the
 * equipment container is replaced, and when the current container's inventory changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UIGetHelperAttribute : UIAutoFillText
{
    public EHelperAttribute HelperAttribute;

    private ItemEquipmentContainer m_equipment;

    public override void OnInit()
    {
        myPlayer.OnBuffListChanged += refreshAttribute;
        myPlayer.OnEquipmentContainerChanged += OnEquipmentChanged;
        // Attaches to the initial equipment container and fills the text straight away, before any
        // event fires.
        OnEquipmentChanged(myPlayer, null);
    }

    public override void OnDeinit()
    {
        myPlayer.OnBuffListChanged -= refreshAttribute;
        myPlayer.OnEquipmentContainerChanged -= OnEquipmentChanged;
        if (m_equipment != null)
        {
            m_equipment.OnInventoryChanged -= refreshAttribute;
        }
        m_equipment = null;
    }

    public void OnEquipmentChanged(object sender, EventArgs args)
    {
        // Detaching from the previous container stops a replaced one from still triggering
        // refreshes and keeps handlers from stacking.
        if (m_equipment != null)
        {
            m_equipment.OnInventoryChanged -= refreshAttribute;
        }
        m_equipment = myPlayer.Equipment;
        m_equipment.OnInventoryChanged += refreshAttribute;
        refreshAttribute(myPlayer, null);
    }

    public void refreshAttribute(object sender, EventArgs args)
    {
        if (myPlayer == null)
        {
            myText.text = "0";
            return;
        }
        myText.text = myPlayer.getHelperAttribute(HelperAttribute).ToString();
    }
}
