/*
 * A merchant whose fillItemList override stocks only one Beer in place of the potion and
 * repair-kit assortment.
 */
using UnityEngine;

[FactoryObject("BarMerchant")]
public class NPCBarMerchantType : NPCMerchantType {

    public NPCBarMerchantType(string name)
        :base(name) {
    }

    protected override void fillItemList() {
        this.addToShop(ItemDatabase.Instance.CreateItem("Beer"));
    }
}
