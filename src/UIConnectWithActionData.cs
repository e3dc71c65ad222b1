/*
 * Binds one action bar slot, numbered by its sibling index, to the player's saved action bar
 * entry. An entry is a string whose first character marks the kind ('i' for item, 's' for skill),
 * followed by the ID. Loading turns an entry into a slot object, and a user assignment writes the
 * slot object back as a string. m_internLock stops the loader's own assignments from being written
 * back. Backpack changes only refresh the shown amount, and the handler follows the backpack when
 * the container is replaced.
 */
using System;

using UnityEngine;

public class UIConnectWithActionData : UIAutoFill {

    public int ID {
        get; private set;
    }

    private UISlotActionBar myActionSlot;

    /// <summary>
    /// True while this code reassigns the slot, so OnAssignChanged ignores the events that result.
    /// </summary>
    private bool m_internLock;

    /// <summary>
    /// The backpack currently subscribed to, kept so the handler can be moved when the player gets
    /// a new one.
    /// </summary>
    private ItemBackpackContainer m_lastBackpackContainer;

    public override void OnAwake() {
        ID = transform.GetSiblingIndex();

        myActionSlot = GetComponent<UISlotActionBar>();
    }

    public override void OnInit() {


        loadActionBarIcon();

        myPlayer.OnBackpackContainerChanged += OnBackpackContainerChanged;
        m_lastBackpackContainer = myPlayer.Backpack;
        m_lastBackpackContainer.OnInventoryChanged += OnInventoryChanged;

        myPlayer.OnActionBarChanged += OnActionBarChanged;

        // This subscription lasts until Unload, unlike the others, which end in OnDeinit.
        myActionSlot.OnAssignChanged += OnAssignChanged;
    }

    public override void OnDeinit() {
        myPlayer.OnBackpackContainerChanged -= OnBackpackContainerChanged;

        if (m_lastBackpackContainer != null) {
            m_lastBackpackContainer.OnInventoryChanged -= OnInventoryChanged;
        }

        myPlayer.OnActionBarChanged -= OnActionBarChanged;
    }

    //Do the check if the id, has the correct skill/item in parent Player
    private void loadActionBarIcon() {

        string id = myPlayer.getActionBarData(ID);

        // An entry needs a kind character and at least one ID character. For example, "sFireball"
        // loads the skill "Fireball", while a null or single-character entry leaves the slot as it
        // is.
        if (id != null && id.Length > 1) {

            if (id[0] == 'i') {

                setItem(id.Substring(1));

            } else if (id[0] == 's') {

                setSkill(id.Substring(1));

            } else {
                // An unknown kind character is logged and the entry is cleared.
                Debug.LogWarning("Player has saved [" + id + "] as ActionBarData at slot #" + ID);
                myPlayer.setActionBarData(ID, null);
            }

        }

    }

    private void OnActionBarChanged(object sender, EventArgs e) {
        loadActionBarIcon();
    }

    private void setItem(string itemID) {

        ItemBase item = ItemDatabase.Instance.CreateItem(itemID);

        // An item ID that the database cannot create clears the entry.
        if (item == null) {
            myPlayer.setActionBarData(ID, null);
            return;
        }

        // The shown count is how many of that item the backpack holds.
        CountedItem ci = new CountedItem(item, myPlayer.Backpack.CountItem(itemID));

        UISlotObject o = UISlotObject.createSlotObject();
        o.setItem(ci);

        m_internLock = true;
        myActionSlot.Unassign(true);
        myActionSlot.Assign(o);
        m_internLock = false;
    }

    private void setSkill(string skillID) {

        LivingSkill ls = myPlayer.getSkill(skillID);

        if (ls == null) {
            myPlayer.setActionBarData(ID, null);
            return;
        }

        UISlotObject o = UISlotObject.createSlotObject();
        o.setSkill(ls);

        m_internLock = true;
        myActionSlot.Unassign(true);
        myActionSlot.Assign(o);
        m_internLock = false;
    }


    protected override void Unload() {
        myActionSlot.OnAssignChanged -= OnAssignChanged;
    }

    private void OnBackpackContainerChanged(object sender, EventArgs args) {

        if (m_lastBackpackContainer != null) {
            m_lastBackpackContainer.OnInventoryChanged -= OnInventoryChanged;
        }

        m_lastBackpackContainer = myPlayer.Backpack;
        m_lastBackpackContainer.OnInventoryChanged += OnInventoryChanged;

        myActionSlot.UpdateAmount();
    }

    private void OnInventoryChanged(object sender, InventoryChangedEventArgs e) {
        myActionSlot.UpdateAmount();
    }

    private void OnAssignChanged(object sender, UIAssignEventArgs args) {

        if (m_internLock) {
            return;
        }

        // Removing the slot object clears the entry. Otherwise the prefix and the object's ID are
        // joined, so 'i' and "Potion" give "iPotion".
        myPlayer.setActionBarData(ID, args.SlotObject == null ? null : getPrefix(args.SlotObject) + args.SlotObject.getID());
    }

    private char getPrefix(UISlotObject obj) {
        if (obj.IsItem) {
            return 'i';
        }

        if (obj.IsSkill) {
            return 's';
        }

        // A slot object that is neither an item nor a skill gives '0', which loadActionBarIcon
        // treats as an unknown kind and clears on the next load.
        return '0';
    }
}
