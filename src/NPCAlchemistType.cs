/// <summary>
/// Alchemist merchant, registered under the factory key "Alchemist", whose shop lists heal and mana
/// potions by tier. Tier 0 of each is always listed, and one more tier is unlocked every 10 NPC
/// levels, up to tier 5 at level 50.
/// </summary>
[FactoryObject("Alchemist")]
public class NPCAlchemistType : NPCMerchantType
{
    public NPCAlchemistType(string name)
        : base(name)
    {
    }

    protected override void fillItemList()
    {
        addToShop(ItemDatabase.Instance.CreateItem("HealPotion0"));
        if (myNPC.Level >= 10)
            addToShop(ItemDatabase.Instance.CreateItem("HealPotion1"));
        if (myNPC.Level >= 20)
            addToShop(ItemDatabase.Instance.CreateItem("HealPotion2"));
        if (myNPC.Level >= 30)
            addToShop(ItemDatabase.Instance.CreateItem("HealPotion3"));
        if (myNPC.Level >= 40)
            addToShop(ItemDatabase.Instance.CreateItem("HealPotion4"));
        if (myNPC.Level >= 50)
            addToShop(ItemDatabase.Instance.CreateItem("HealPotion5"));

        // Mana potions use the same thresholds as heal potions. A level 25 NPC lists tiers 0 to 2
        // of each, six items in all.
        addToShop(ItemDatabase.Instance.CreateItem("ManaPotion0"));
        if (myNPC.Level >= 10) addToShop(ItemDatabase.Instance.CreateItem("ManaPotion1"));
        if (myNPC.Level >= 20) addToShop(ItemDatabase.Instance.CreateItem("ManaPotion2"));
        if (myNPC.Level >= 30) addToShop(ItemDatabase.Instance.CreateItem("ManaPotion3"));
        if (myNPC.Level >= 40) addToShop(ItemDatabase.Instance.CreateItem("ManaPotion4"));
        if (myNPC.Level >= 50) addToShop(ItemDatabase.Instance.CreateItem("ManaPotion5"));
    }
}
