/*
 * Binds one UI slot to either an equipment slot or a backpack index of the local player, chosen by
 * InventoryType. OnInit resolves the slot ID, subscribes to the player's container-replaced event
 * and to the current container's change event, then runs a first refresh. When the player gets a
 * new container, the handler moves across to it. Each refresh compares the container's item with
 * what the UI slot holds and reassigns only on a change. Drag swaps between two such slots are
 * forwarded to the player.
 */
using System;

using UnityEngine;

public class UIConnectInventorySlot : UIAutoFill {

    public EInventoryType InventoryType;

    /// <summary>
    /// Extra objects that are shown and hidden together with this slot.
    /// </summary>
    public GameObject[] AddedGOs;

    private UISlotEquipment m_equipSlot;
    private UISlotInventory m_inventorySlot;

    /// <summary>
    /// For equipment this is the EEquipmentSlot value cast to int; for the backpack it is the
    /// sibling index of this object's parent.
    /// </summary>
    private int m_slotID;

    private ItemEquipmentContainer m_equipment;
    private ItemBackpackContainer m_backpack;

    public override void OnInit() {

        if (InventoryType == EInventoryType.Equipment) {

            m_equipSlot = GetComponent<UISlotEquipment>();
            m_slotID = (int) m_equipSlot.Slot;

            // Visibility is decided once here from the player's class, and a hidden slot returns
            // before subscribing to anything.
            setVisible(isVisible(myPlayer));

            if (!isVisible(myPlayer)) {
                return;
            }

            m_equipSlot.OnSwap += OnSwap;
            myPlayer.OnEquipmentContainerChanged += OnEquipmentContainerChanged;
            m_equipment = myPlayer.Equipment;
            myPlayer.Equipment.OnInventoryChanged += OnEquipmentChanged;
            OnEquipmentChanged(myPlayer.Equipment, null);

        } else if (InventoryType == EInventoryType.Backpack) {

            // Backpack slots are numbered by where the parent sits among its siblings, so
            // reordering the parents changes which backpack index each one shows.
            m_slotID = transform.parent.GetSiblingIndex();

            m_inventorySlot = GetComponent<UISlotInventory>();
            m_inventorySlot.OnSwap += OnSwap;

            // The UI slot gets the same index as m_slotID.
            m_inventorySlot.SlotID = m_slotID;

            myPlayer.OnBackpackContainerChanged += OnBackpackContainerChanged;
            m_backpack = myPlayer.Backpack;
            myPlayer.Backpack.OnInventoryChanged += OnBackpackChanged;
            OnBackpackChanged(myPlayer.Backpack, null);
        }

    }

    /// <summary>
    /// Backpack slots are always visible. Equipment slots for Back and Pet are always hidden, and
    /// OffHand is hidden for the Mage class only.
    /// </summary>
    private bool isVisible(Player p) {

        if (InventoryType != EInventoryType.Equipment) {
            return true;
        }

        if (m_equipSlot.Slot == EEquipmentSlot.OffHand && p.PlayerClass == EPlayerClass.Mage) {
            return false;
        }

        if (m_equipSlot.Slot == EEquipmentSlot.Back) {
            return false;
        }

        if (m_equipSlot.Slot == EEquipmentSlot.Pet) {
            return false;
        }

        return true;
    }

    private void setVisible(bool b) {
        gameObject.SetActive(b);

        if (AddedGOs != null) {
            foreach (GameObject go in AddedGOs) {
                go.SetActive(b);
            }

        }
    }

    private void OnSwap(object sender, UISlotSwapEventArgs e) {
        // Only a drop onto another object that carries this component becomes a swap; anything
        // else is ignored.
        UIConnectInventorySlot connect = e.To != null ? e.To.GetComponent<UIConnectInventorySlot>() : null;

        if (connect == null) {
            return;
        }

        Player p = EntityManager.getCurrentPlayer();

        // Source and target are passed as (inventory type, slot ID) pairs, with whether Left Alt
        // is held as the last argument.
        p.swapItems(InventoryType, m_slotID, connect.InventoryType, connect.m_slotID, Input.GetKey(KeyCode.LeftAlt));
    }

    private void OnEquipmentContainerChanged(object sender, EventArgs e) {
        Player p = sender as Player;
        if (p == null) {
            return;
        }

        // The handler moves from the container it was on to the current one, so it is held once
        // even when the same container is reported again.
        if (m_equipment != null) {
            m_equipment.OnInventoryChanged -= OnEquipmentChanged;
        }
        m_equipment = p.Equipment;
        p.Equipment.OnInventoryChanged += OnEquipmentChanged;
        OnEquipmentChanged(p.Equipment, null);
    }

    private void OnBackpackContainerChanged(object sender, EventArgs e) {
        Player p = sender as Player;
        if (p == null) {
            return;
        }

        if (m_backpack != null) {
            m_backpack.OnInventoryChanged -= OnBackpackChanged;
        }
        m_backpack = p.Backpack;
        p.Backpack.OnInventoryChanged += OnBackpackChanged;
        OnBackpackChanged(p.Backpack, null);
    }

    private void OnEquipmentChanged(object sender, EventArgs e) {
        ItemEquipmentContainer container = sender as ItemEquipmentContainer;
        if (sender == null) {
            return;
        }

        ItemEquipment item = container.getEquipment(m_equipSlot.Slot);

        // An empty container slot clears the UI slot. A different item replaces it, and the same
        // item is left as it is.
        if (item == null) {

            if (m_equipSlot.IsAssigned()) {

                m_equipSlot.Unassign(true);
            }
        } else {

            // A slot that holds another item is cleared first, so the block below assigns the new
            // one.
            if (m_equipSlot.IsAssigned() && m_equipSlot.getAsEquipment() != item) {

                m_equipSlot.Unassign(true);
            }

            if (!m_equipSlot.IsAssigned()) {
                UISlotObject cb = UISlotObject.createSlotObject();

                // Equipment always shows a count of 1.
                cb.setItem(new CountedItem(item, 1));

                m_equipSlot.Assign(cb);

            }
        }
    }

    private void OnBackpackChanged(object sender, EventArgs e) {
        ItemBackpackContainer container = sender as ItemBackpackContainer;
        if (sender == null) {
            return;
        }

        // Indexes at or past UseableSlots disable the slot component. For example, with 24 usable
        // slots, index 24 and above are disabled while still showing any item they hold.
        m_inventorySlot.enabled = m_slotID < container.UseableSlots;

        SlotItem item = container.getItemFromSlot(m_slotID);

        if (item == null) {

            if (m_inventorySlot.IsAssigned()) {
                m_inventorySlot.Unassign(true);
            }
        } else {

            // Items are matched by ID, and when the ID is the same only the shown amount is
            // refreshed below.
            if (m_inventorySlot.IsAssigned() && m_inventorySlot.getItemID() != item.ID) {

                m_inventorySlot.Unassign(true);
            }

            if (!m_inventorySlot.IsAssigned()) {
                UISlotObject cb = UISlotObject.createSlotObject();

                cb.setItem(item);

                m_inventorySlot.Amount = item.Count;

                m_inventorySlot.Assign(cb);

            } else {
                if (m_inventorySlot.Amount != item.Count) {
                    m_inventorySlot.Amount = item.Count;
                }
            }
        }
    }

    public override void OnDeinit() {
        
        // Hidden slots returned from OnInit before subscribing, so an inactive object skips the
        // unsubscription.
        if (!gameObject.activeSelf) {
            return;
        }
          

        if (InventoryType == EInventoryType.Equipment) {
            myPlayer.OnEquipmentContainerChanged -= OnEquipmentContainerChanged;
            myPlayer.Equipment.OnInventoryChanged -= OnEquipmentChanged;
        } else if (InventoryType == EInventoryType.Backpack) {
            myPlayer.OnBackpackContainerChanged -= OnBackpackContainerChanged;
            myPlayer.Backpack.OnInventoryChanged -= OnBackpackChanged;
        }

    }

}
