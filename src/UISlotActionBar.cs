/*
 * Action bar slot that accepts only skills and consumables, shows a stack count and a
 * not-available icon, and can be fired by a hotkey. Awake adds a UIConnectWithHotkey component and
 * Start binds it to HotkeyCode and HotkeyModifier. A hotkey press goes through the same
 * mySlotAction click path as a left mouse click. While an object is assigned, the slot listens to
 * its amount changes so the display stays current.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISlotActionBar : UISlotBase {
    public GameObject AmountContainer;
    public TextMeshProUGUI TextAmount;
    public GameObject IconNA;

    [Header("Activate by Hotkey")]
    public KeyCode HotkeyCode = KeyCode.None;
    public InputAdapter.EHotkeyModifier HotkeyModifier = InputAdapter.EHotkeyModifier.None;
    public TextMeshProUGUI HotkeyField;

    // Info about yourself
    public int Amount { get { return m_assignedObject != null ? m_assignedObject.getAmount() : 0; } }

    // Action from Hotkeys
    protected UIConnectWithHotkey myHotkeyAction;

    protected override void Awake() {
        base.Awake();
        myHotkeyAction = gameObject.AddComponent<UIConnectWithHotkey>();
        myHotkeyAction.OnHotkey += OnHotkey;
    }

    protected override void Start() {
        base.Start();
        UpdateHotkey();
    }

    protected override void OnEnable() {
        base.OnEnable();
        internUpdateAmount();
    }

    private void Update() {
        // For skills this runs every frame, so the icon follows CanCastSkill and replaces what
        // internUpdateAmount set from the amount.
        if (m_assignedObject != null && m_assignedObject.IsSkill && IconNA != null) IconNA.SetActive(!m_assignedObject.CanCastSkill);
    }


    // Basic functions
    protected override bool HoldObject { get { return false; } }
    protected override bool canBeDropped(UISlotObject obj) { return obj != null && (obj.IsSkill || obj.IsConsumable); }

    /// <summary>
    /// Must be called again whenever HotkeyCode or HotkeyModifier changes, because both the label
    /// and the binding are set only here.
    /// </summary>
    public void UpdateHotkey() {
        // Display our hotkey
        if (HotkeyField != null) HotkeyField.text = HotkeyCode != KeyCode.None ? getHotkeyText() : string.Empty;

        // Connect to Action UseActionWhenHotkeyPressed.OnHotkey
        myHotkeyAction.SetHotkey(HotkeyCode, HotkeyModifier, true);
    }

    public void OnHotkey(object sender, EventArgs args) {
        if (mySlotAction != null && m_assignedObject != null) {
            mySlotAction.OnClick(m_assignedObject, PointerEventData.InputButton.Left);
        }
    }

    private void OnChangedAmount(ushort val) {
        internUpdateAmount();
    }

    public void UpdateAmount() {
        internUpdateAmount();
    }

    private void internUpdateAmount() {
        int amount = Amount;
        if (AmountContainer != null) {
            // The count is shown only for more than one item; an amount of 1 hides it, and so does
            // an empty slot, whose Amount is 0.
            AmountContainer.SetActive(m_assignedObject != null && amount > 1);
        } else {
            Debug.LogError("AmountContainer is null - that should not happen >.<");
        }
        // An assigned object with amount 0 marks the slot as not available.
        if (IconNA != null) IconNA.SetActive(m_assignedObject != null && amount == 0);
        TextAmount.text = amount.ToString();
    }


    // Events for UISlotObject
    protected override void OnAssign() {
        internUpdateAmount();
        if (m_assignedObject != null)
            m_assignedObject.OnChangedAmount += OnChangedAmount;
    }

    protected override void OnPreUnassign() {
        // Removes the handler before the object is cleared, because afterwards m_assignedObject no
        // longer refers to the old object.
        if (m_assignedObject != null)
            m_assignedObject.OnChangedAmount -= OnChangedAmount;
    }

    protected override void OnUnassign() {
        internUpdateAmount();
    }

    protected override void OnClick(PointerEventData.InputButton button) {
        if (button == PointerEventData.InputButton.Left && m_assignedObject.IsConsumable) {
            m_assignedObject.useConsumable(EntityManager.getCurrentPlayer());
            // Refreshes the display right away after using the item, so it doesn't depend on the
            // amount event arriving.
            internUpdateAmount();
        }
    }


    // More functions
    private string getHotkeyText() {
        // The modifier is looked up as "M" plus its enum name and joined to the key name with "+",
        // e.g. the lookup for "M" + modifier, then "+", then the lookup for "F1".
        if (HotkeyModifier != InputAdapter.EHotkeyModifier.None) return UIManager.GetLngConfig("M" + HotkeyModifier.ToString()) + "+" + UIManager.GetLngConfig(HotkeyCode.ToString());
        else return UIManager.GetLngConfig(HotkeyCode.ToString());
    }
}
