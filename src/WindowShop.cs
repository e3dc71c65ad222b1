/*
 * Presents a shop as a set of windows opened and closed together. It lists one shop entry per
 * item, priced with a stored factor, and forwards buy and sell sound cues to IngameMenuScreen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowShop : MonoBehaviour
{
	public static WindowShop Instance;

    public TextMeshProUGUI ShopName;
    public Transform ItemListParent;
    public Scrollbar VerticalScrollbar;

    public UIWindow[] WindowsToShow;

    /// <summary>
    /// Open state comes from the first window only, so the array must not be empty.
    /// </summary>
    public bool IsShowing { get { return WindowsToShow[0].IsOpen; } }

    /// <summary>
    /// Set by setFactor and passed to each entry when it is created, so it must be set before
    /// setItemList to take effect.
    /// </summary>
    private float PriceFactor;

    private void Awake()
    {
		Instance = this;
    }

    public void Hide()
    {
        foreach (var window in this.WindowsToShow)
            window.Hide();

    }

    public void Show()
    {
        foreach (var window in this.WindowsToShow)
            window.Show();

        // The scrollbar value is reset to 1 each time the shop opens.
        this.VerticalScrollbar.value = 1;
    }

    public void setShopName(string name)
    {
        ShopName.text = name;
    }

    public void setCurrency(string currencyItem)
    {
        if (string.IsNullOrEmpty(currencyItem))
            return;
    }

    public void setFactor(float priceFactor)
    {
        PriceFactor = priceFactor;
    }

    public void setItemList(CountedItem[] itemList)
    {
        resetItemList();

        for (int i=0; i < itemList.Length; i++)
        {
            var entry = UIShopEntry.create();
            // Entry IDs are the item's index in the array passed in.
            entry.ID = i; //Careful: the ids that ListID handles are not related to those from the spawner!
            entry.SetItem(itemList[i], PriceFactor);
            entry.transform.SetParent(ItemListParent, false);
        }
    }

    private void resetItemList()
    {
        // Detaches each child before Destroy so childCount drops right away and the loop ends.
        while (ItemListParent.childCount > 0)
        {
            Transform child = ItemListParent.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    public void PlaySound_BuySuccess()
    {
        IngameMenuScreen.Instance.PlaySound_BuySuccess();
    }

    /// <summary>
    /// Buy and sell failures both play the same fail sound.
    /// </summary>
    public void PlaySound_BuyFail()
    {
        IngameMenuScreen.Instance.PlaySound_Fail();
    }

    public void PlaySound_SellSuccess()
    {
        IngameMenuScreen.Instance.PlaySound_SellSuccess();
    }

    public void PlaySound_SellFail()
    {
        IngameMenuScreen.Instance.PlaySound_Fail();
    }
}
