/*
 * Ties a toggle to the style of one equipment slot: on means any style other than "NONE", and off
 * means "NONE". The toggle is synced from the player's equipment at init and whenever the
 * container is replaced. A user toggle writes the style locally and, on a client, also sends it to
 * the server.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class UIConnectEquipmentChanger : UIAutoFill {

    public Toggle Toggle;
    public EEquipmentSlot Slot;

    private ItemEquipmentContainer m_equipmentContainer;
    private bool m_isSetup;

    public override void OnInit() {
        myPlayer.OnEquipmentContainerChanged += OnEquipmentChanged;
        OnEquipmentChanged(myPlayer, null);
    }

    private void OnEquipmentChanged(object sender, EventArgs e) {
        Player p = sender as Player;

        if (p == null) {
            return;
        }

        m_equipmentContainer = p.Equipment;

        // Setting Toggle.isOn can raise OnToggleChanged; the flag stops that echo from writing
        // the style back.
        m_isSetup = true;
        Toggle.isOn = m_equipmentContainer.getStyleID(Slot) != "NONE";
        m_isSetup = false;

    }

    public void OnToggleChanged() {
        if (m_isSetup) {
            return;
        }

        // Turning the toggle on writes an empty style ID, and turning it off writes "NONE".
        string styleID = Toggle.isOn ? string.Empty : "NONE";

        m_equipmentContainer.setStyleID((int)Slot, styleID);

        // Only clients send the event, and it targets the server alone.
        if (GameVars.Session.IsClient) {
            EventInventoryChangeStyle e = EventInventoryChangeStyle.Create(Bolt.GlobalTargets.OnlyServer);

            e.SlotID = (int)Slot;
            e.Style = styleID;

            e.Send();
        }

    }

    public override void OnDeinit() {
        myPlayer.OnEquipmentContainerChanged -= OnEquipmentChanged;
    }
}
