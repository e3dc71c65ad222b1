/*
 * A traveling merchant that charges 1.1 times normal prices. Its stock holds the base merchant's
 * healing potions, one mana potion, a reduced set of repair kits and randomly generated common
 * equipment.
 */
using UnityEngine;
using System;

[FactoryObject("SmallTravelingMerchant")]
public class NPCSmallTravelingMerchantType : NPCMerchantType {
    public NPCSmallTravelingMerchantType(string name)
        :base(name) {
    }

    public override float PriceFactor {
        get {
            return 1.1f;
        }
    }

    /// <summary>
    /// Rerolled on every GenerateNew, so the equipment changes with each refresh.
    /// </summary>
    protected override void fillItemList() {

        this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion0"));
        if(myNPC.Level >= 10) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion1"));
        }
        if(myNPC.Level >= 20) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion2"));
        }
        if(myNPC.Level >= 30) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion3"));
        }
        if(myNPC.Level >= 40) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion4"));
        }
        if(myNPC.Level >= 50) {
            this.addToShop(ItemDatabase.Instance.CreateItem("HealPotion5"));
        }

        this.addToShop(ItemDatabase.Instance.CreateItem("ManaPotion0"));

        this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit0"));
        if(myNPC.Level >= 5) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit2"));
        }
        if(myNPC.Level >= 25) {
            this.addToShop(ItemDatabase.Instance.CreateItem("RepairKit4"));
        }
        
        this.addToShop(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot(EEquipmentSlot.MainHand).setRarity(EItemRarity.Common)));
        // The int overload of Random.Range excludes its max, so 2 to 4 extra items follow the
        // fixed common main-hand one. Each is for slot value 0 to 4 at the NPC's level.
        int weaponCount = UnityEngine.Random.Range(2, 5);
        for(int i = 0; i < weaponCount; i++) {
            this.addToShop(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot((EEquipmentSlot)UnityEngine.Random.Range(0, 5)).setRarity(EItemRarity.Common)));
        }
    }
}
