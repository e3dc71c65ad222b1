/*
 * One shop row that shows an item with its price scaled by a factor; a right click on the slot
 * starts a purchase. If the player can afford the item, a number window asks for the amount, or 1
 * is taken when only one fits. The amount is then confirmed in a dialog before the shop manager is
 * asked to buy under this entry's ID.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UIShopEntry : MonoBehaviour {

    public UISlotShop ShopSlot;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Cost;
    public int ID;

    protected ItemBase myItem;
    private uint m_buyPrice;

    private void OnDestroy() {
        ShopSlot.OnTooltip(false);
    }
    
    public void SetItem(CountedItem citem, float priceFactor) {
        UISlotObject so = UISlotObject.createSlotObject();
        so.setItem(citem);
        ShopSlot.Assign(so);
        ShopSlot.OnClickEvent += OnClick;
        
        Name.text = citem.Item.getName();

        // Truncated to whole gold; for example, price 10 with factor 1.25 gives 12.
        m_buyPrice = (uint)(citem.Item.BuyPrice * priceFactor);
        
        Cost.text = m_buyPrice.ToString();

        myItem = citem.Item;
    }

    private void OnClick(object sender, UIClickEventArgs e) {
        if (e.Button != PointerEventData.InputButton.Right) {
            return;
        }

        Player p = EntityManager.getCurrentPlayer();

        if (p.Gold < m_buyPrice) {
            BaseManager<ShopWindowManager>.Instance.OnShopAnswer(false, false);
        } else {
            // Capped at 99, by what the gold buys, and by one stack; a price of 0 removes the gold
            // limit. For example, 250 gold at price 30 gives 8.
            int maxAmount = Mathf.Min(
                99,
                m_buyPrice == 0 ? 99 : (int)(p.Gold / m_buyPrice),
                myItem.StackSize);

            if(maxAmount == 1) {
                OnNumberChosen(1, null);
            } else {
                WindowNumberRequest.Instance.OpenWindow(OnNumberChosen, null, 1, maxAmount, 1, (int)m_buyPrice);
            }
        }
    }

    private void OnNumberChosen(int k, object value) {
        if (k < 1) {
            return;
        }

        WindowDialog.Instance.OpenConfirmation(CUtils.Format(
                   UIManager.GetLngInterface("Backpack.BuyItem"),
                   (k > 1 ? k + "x " : string.Empty) + myItem.getName(),
                   RarityHelper.getHexFromRarity(myItem.Rarity)),
                   OnBuyItem, k);
    }

    private void OnBuyItem(bool b, object value) {
        if (!b) {
            return;
        }
        // The chosen amount arrives as the dialog's payload.
        int k = (int)value;

        BaseManager<ShopWindowManager>.Instance.BuyItem(ID, (ushort)k);
    }

    public static UIShopEntry create() {
        GameObject go = Instantiate(BaseManager<SGDataManager>.Instance.LoadPrefabUI("ShopEntry"));
        return go.GetComponent<UIShopEntry>();
    }

}
