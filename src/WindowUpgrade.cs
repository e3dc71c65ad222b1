/*
 * Shows an upgrade window: the title, hint and matching icons follow the upgrade type, with an
 * optional target item, a list of required items and a gold price, and the Upgrade and Cancel
 * presses go to UpgradeWindowManager. The Upgrade button is enabled only when the price is above
 * zero and affordable and every required item entry has enough. It is recomputed when the cost
 * text changes while the window is shown and when any requirement entry's amount changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System;

public class WindowUpgrade : MonoBehaviour
{
    public static WindowUpgrade Instance;

    public enum UpgradeType
    {
        Tailor,
        TravelingMerchant,
    }

    public TextMeshProUGUI WindowName;
    public TextMeshProUGUI NPCName;
    public TextMeshProUGUI UpgradeName;
    public TextMeshProUGUI UpgradeHint;
    public UIInterfaceEntry UpgradeEntry;
    public Transform IconParent;
    public Transform RequirementsParent;
    public UIGetGoldWithNeed CostText;
    public UIButtonExtended ButtonUpgrade;

    private UIWindow m_myWindow;
    private RectTransform m_myTransform;
    /// <summary>
    /// Requirement entries are kept so their handlers can be removed before they are destroyed.
    /// </summary>
    private List<UIInterfaceEntry> m_allUpgradeEntries;

    /// <summary>
    /// Window heights without and with the target item entry; setTargetItem picks one.
    /// </summary>
    public float HeightDefault = 370;
    public float HeightWithEntry = 430;

    public bool IsShowing { get { return m_myWindow.IsOpen; } }

    void Awake()
    {
        Instance = this;
        m_myWindow = GetComponent<UIWindow>();
        m_myTransform = GetComponent<RectTransform>();
        m_allUpgradeEntries = new List<UIInterfaceEntry>();
    }

    public void Show()
    {
        m_myWindow.Show();
        // Subscribed only while shown; Hide removes it.
        CostText.OnTextChanged += updateButtonState;
        updateButtonState();
    }

    public void Hide()
    {
        m_myWindow.Hide();
        CostText.OnTextChanged -= updateButtonState;
    }

    void updateButtonState()
    {
        // A price of 0 keeps the button disabled even when enough gold is held.
        bool hasEnough = CostText.HasEnough && CostText.Need > 0;
        foreach (var entry in m_allUpgradeEntries)
        {
            hasEnough &= entry.HasEnough;
        }
        ButtonUpgrade.interactable = hasEnough;
    }

    public void BtnUpgrade()
    {
        BaseManager<UpgradeWindowManager>.Instance.DoUpgrade();
    }

    public void BtnCancel()
    {
        BaseManager<UpgradeWindowManager>.Instance.CloseWindow();
    }

    public void setWindowName(string name)
    {
        WindowName.text = name;
    }

    public void setUpgradeType(UpgradeType upgradeType)
    {
        UpgradeName.text = UIManager.GetLngInterface("UpgradeWindow.Title." + upgradeType.ToString());
        UpgradeHint.text = UIManager.GetLngInterface("UpgradeWindow.Hint." + upgradeType.ToString());
        for (int i = 0; i < IconParent.childCount; i++)
        {
            Transform icon = IconParent.GetChild(i);
            // An icon is shown when its object name contains the type name, e.g. "Tailor".
            icon.gameObject.SetActive(icon.name.Contains(upgradeType.ToString()));
        }
    }

    public void setTargetItem(CountedItem item)
    {
        if (item != null)
            UpgradeEntry.SetItem(item);

        UpgradeEntry.gameObject.SetActive(item != null);
        // Only the height changes; the width is kept.
        m_myTransform.sizeDelta = new Vector2(m_myTransform.sizeDelta.x, item != null ? HeightWithEntry : HeightDefault);
    }

    public void setRequirements(CountedItem[] itemList)
    {
        resetItemList();

        // With no requirements, the button depends only on the price.
        if (itemList == null || itemList.Length == 0)
            return;

        for (int i = 0; i < itemList.Length; i++)
        {
            var newEntry = UIInterfaceEntry.create();
            newEntry.ShowNeededAmount(true);
            newEntry.SetItem(itemList[i]);
            newEntry.transform.SetParent(RequirementsParent);
            newEntry.transform.localScale = Vector3.one;
            // Each entry refreshes the button state when its held amount changes.
            newEntry.OnAmountChanged += updateButtonState;
            m_allUpgradeEntries.Add(newEntry);
        }
    }

    public void setPrice(uint amount)
    {
        CostText.Need = amount;
    }

    void resetItemList()
    {
        foreach (var entry in m_allUpgradeEntries)
        {
            // Handlers are removed before the entries are destroyed.
            entry.OnAmountChanged -= updateButtonState;
        }
        m_allUpgradeEntries.Clear();

        while (RequirementsParent.childCount > 0)
        {
            var child = RequirementsParent.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    public void PlaySound_Success()
    {
        IngameMenuScreen.Instance.PlaySound_BuySuccess();
    }

    public void PlaySound_Fail()
    {
        IngameMenuScreen.Instance.PlaySound_Fail();
    }
}
