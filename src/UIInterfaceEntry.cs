/*
 * A list entry that shows one counted item in a slot and can compare the current player's backpack
 * count against the needed count. Start subscribes to the backpack's inventory changes and to the
 * player's backpack swaps, and a swap moves the inventory subscription to the new backpack. Each
 * refresh updates the slot text and the stored amounts read by HasEnough, then raises
 * OnAmountChanged. Until SetItem is called, refreshes do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInterfaceEntry : MonoBehaviour {

    public System.Action OnAmountChanged;
    public System.Action OnClick;

	public UISlotInterface UpgradeSlot;
    public GameObject GOMark;
    public GameObject GOCheckmark;

    private bool m_showNeededAmount = false;
    private bool m_forcedNumber = false;
    private int m_currentAmount = 0;
    private int m_neededAmount = 0;

    private CountedItem m_targetItem = null;
    private ItemBackpackContainer m_lastBackpackContainer;
	
    public void SetMarked(bool b) {
        GOMark.SetActive(b);
    }

    public void SetCheckmarked(bool b) {
        GOCheckmark.SetActive(b);
    }

    /// <summary>
    /// Before SetItem both amounts are 0, so this returns true.
    /// </summary>
    public bool HasEnough {
        get { return m_currentAmount >= m_neededAmount; }
    }

    public void ShowNeededAmount(bool b) {
        m_showNeededAmount = b;
    }

    public void SetForcedNumber(bool b) {
        m_forcedNumber = b;
    }

    private void Start() {
        Player p = EntityManager.getCurrentPlayer();

        if (p == null) {
            return;
        }

        m_lastBackpackContainer = p.Backpack;
        m_lastBackpackContainer.OnInventoryChanged += OnInventoryChanged;
        p.OnBackpackContainerChanged += OnBackpackContainerChanged;

        UpgradeSlot.OnClickEvent += OnClickEvent;
    }

    private void OnDestroy() {
        Player p = EntityManager.getCurrentPlayer();

        if (p == null) {
            return;
        }

        // The stored container is used so the unsubscribe targets the backpack that was actually
        // subscribed, even after a swap.
        m_lastBackpackContainer.OnInventoryChanged -= OnInventoryChanged;
        p.OnBackpackContainerChanged -= OnBackpackContainerChanged;

        UpgradeSlot.OnClickEvent -= OnClickEvent;

        UpgradeSlot.OnTooltip(false);
    }

    private void OnClickEvent(object sender, UIClickEventArgs e) {
        if (OnClick != null)
            OnClick();
    }

    /// <summary>
    /// Unsubscribe from the old backpack before taking the new one, or the old container would keep
    /// calling into this entry.
    /// </summary>
    private void OnBackpackContainerChanged(object sender, System.EventArgs e) {
        m_lastBackpackContainer.OnInventoryChanged -= OnInventoryChanged;
        m_lastBackpackContainer = EntityManager.getCurrentPlayer().Backpack;
        m_lastBackpackContainer.OnInventoryChanged += OnInventoryChanged;
        updateAmount();
    }

    private void OnInventoryChanged(object sender, InventoryChangedEventArgs e) {
        updateAmount();
    }

    private void updateAmount() {
        if (m_targetItem == null) {
            return;
        }

		UpgradeSlot.setTextToNeed(m_showNeededAmount);

        // Needed mode counts what the backpack holds against the item's count; for example 3 held
        // and 5 needed leaves HasEnough false.
        if (m_showNeededAmount) {
            Player p = EntityManager.getCurrentPlayer();

            m_currentAmount = p.Backpack.CountItem(m_targetItem.Item);
            m_neededAmount = m_targetItem.Count;

            UpgradeSlot.setNeededText(m_currentAmount, m_neededAmount);
        } else {
            m_currentAmount = m_targetItem.Count;
            m_neededAmount = 0;

			UpgradeSlot.setAmountText(m_currentAmount);
            if (m_forcedNumber) {
                UpgradeSlot.setTextToNeed(false);
            }
        }        

        if (OnAmountChanged != null)
            OnAmountChanged();
    }

    public void SetItem(CountedItem citem) {
        m_targetItem = citem;

        UISlotObject so = UISlotObject.createSlotObject();
        so.setItem(citem);
        UpgradeSlot.Assign(so);

        updateAmount();
    }



    public static UIInterfaceEntry create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("InterfaceEntry"));
        return go.GetComponent<UIInterfaceEntry>();
    }

}
