/*
 * Backpack slot that holds an item object, shows its stack count and turns pointer clicks into
 * sell, equip, use, drop or destroy requests. The Amount setter pushes the count into the assigned
 * UISlotObject and refreshes the count badge. Assigning an object also hands it this slot's
 * SlotID, so its later player calls address this backpack slot. Clicks are ignored while the slot
 * is empty or locked by being disabled. A middle click asks for a count when the stack holds more
 * than one item, then OnNumberChoosen opens a drop or destroy confirmation whose callback carries
 * out the action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// This mono behaviour will be added over code onto each slot of the backpack window or shop.
public class UISlotInventory : UISlotBase
{
	private ushort m_amount = 0;
    public GameObject AmountContainer;
	public TextMeshProUGUI TextAmount;
    public GameObject LockSymbol;

	public int SlotID;

    /// <summary>
    /// Setting the amount first rewrites the assigned object's counted item through setAmount, then
    /// redraws the badge. Reading returns only the local copy.
    /// </summary>
    public ushort Amount
    {
        get
        {
            return m_amount;
        }

        set
        {
            m_amount = value;

            if(m_assignedObject != null)
            {
                m_assignedObject.setAmount(m_amount);
            }

            updateAmount();
        }
    }

    protected override bool HoldObject { get { return true; } }

	/// <summary>
	/// Only item objects are accepted here, so a skill dragged onto a backpack slot is refused.
	/// </summary>
	protected override bool canBeDropped(UISlotObject obj)
	{
		return obj.IsItem;
	}

	protected override bool HasGenericClickAction
	{
		get
		{
			return false;
		}
	}

    public string getItemID()
    {
        if(m_assignedObject != null)
        {
            return m_assignedObject.getID();
        } else
        {
            return null;
        }
    }

    /// <summary>
    /// Cleared in OnEnable and set in OnDisable. OnClick ignores every button while it is set.
    /// </summary>
    private bool m_isLocked { get; set; }

    protected override void OnEnable()
    {
        base.OnEnable();
        updateAmount();
        setLocked(false);
    }

	protected override void OnDisable()
	{
		base.OnDisable();
        setLocked(true);
	}

    private void setLocked(bool b)
    {
        m_isLocked = b;
        if(LockSymbol != null)
        {
            LockSymbol.SetActive(m_isLocked);
        }
    }

    private void updateAmount()
    {
        // The badge shows only for stacks above one. Amount 1 hides it and Amount 3 shows "3". The
        // text is written even while the badge is hidden.
        AmountContainer.SetActive(m_assignedObject != null && Amount > 1);
        TextAmount.text = Amount.ToString();
    }

	protected override void OnAssign()
	{
        updateAmount();
        if(m_assignedObject != null)
        {
            // The object forwards equip, drop, destroy, sell and consume calls using this ID, so
            // it is set again on every assignment.
            m_assignedObject.setSlotID(SlotID);
        }
	}

	protected override void OnUnassign()
	{
		updateAmount();
	}

	protected override void OnClick(PointerEventData.InputButton button)
	{
        // Empty or locked slots ignore clicks, which also keeps the later m_assignedObject calls
        // from running on null.
        if (m_assignedObject == null || m_isLocked)
            return;

        // in Shop: Click on item to sell.
        if (WindowShop.Instance.IsShowing)
        {
            if(button == PointerEventData.InputButton.Right)
            {
                m_assignedObject.tryToSellItem();
            }
        }
        // Click on equipment to equip.
        else if (button == PointerEventData.InputButton.Right && m_assignedObject.isEquippable())
        {
            m_assignedObject.equipItem(Input.GetKey(KeyCode.LeftAlt));
        }
        else if(button == PointerEventData.InputButton.Right && m_assignedObject.IsConsumable)
        {
            m_assignedObject.useConsumableAt(SlotID, EntityManager.getCurrentPlayer());
        }
        
        // Middle click on item to destroy / drop it.
        if(button == PointerEventData.InputButton.Middle)
        {
            // A single item goes straight to confirmation. Larger stacks open the number window
            // with the stack size, and destroyOver travels through it as the callback value.
            int itemamount = m_assignedObject.getStackAmount();
            bool destroyOver = Input.GetKey(KeyCode.LeftControl);
            if(itemamount == 1)
            {
				OnNumberChoosen(1, destroyOver);
            } else
            {
				WindowNumberRequest.Instance.OpenWindow(OnNumberChoosen, destroyOver, 1, itemamount, itemamount, 0);
            }
        }
	}

	void OnNumberChoosen(int k, object value)
	{
		// A negative count stops here, so no dialog opens.
		if (k < 0) return;

		bool destroyOver = (bool)value;
		if (destroyOver)
		{
			// The name gets a count prefix only for more than one item: k = 3 gives "3x " plus the
			// name, and k = 1 gives the bare name. k is handed on to the confirmation callback.
			WindowDialog.Instance.OpenConfirmation(CUtils.Format(UIManager.GetLngInterface("Backpack.DestroyItem"), (k > 1 ? k + "x " : "") + m_assignedObject.ItemName, m_assignedObject.ItemRarity), OnDestroyItem, k);
		}
		else
		{
			WindowDialog.Instance.OpenConfirmation(CUtils.Format(UIManager.GetLngInterface("Backpack.DropItem"), (k > 1 ? k + "x " : "") + m_assignedObject.ItemName, m_assignedObject.ItemRarity), OnDropItem, k);
		}
	}

	void OnDestroyItem(bool b, object value)
	{
		// The confirmed count is narrowed to ushort. Nothing happens unless the dialog answer b is
		// true.
		int amount = (int)value;
		if(b)
		{
			m_assignedObject.destroyItem((ushort)amount);
		}
	}

	void OnDropItem(bool b, object value)
	{
		int amount = (int)value;
		if (b)
		{
			m_assignedObject.dropItem((ushort)amount);
		}
	}
}
