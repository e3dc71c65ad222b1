/// <summary>
/// Chef merchant registered as "Chef". Its shop always lists six basic cooking ingredients, adds
/// pork and milk from NPC level 5 and fish from level 10.
/// </summary>
[FactoryObject("Chef")]
public class NPCChefType : NPCMerchantType
{
    public NPCChefType(string name)
        : base(name)
    {
    }

    protected override void fillItemList()
    {
        addToShop(ItemDatabase.Instance.CreateItem("PacketOfSalt"));
        addToShop(ItemDatabase.Instance.CreateItem("PacketOfPepper"));
        addToShop(ItemDatabase.Instance.CreateItem("PacketOfSugar"));
        addToShop(ItemDatabase.Instance.CreateItem("JugOfWater"));
        addToShop(ItemDatabase.Instance.CreateItem("BagOfRice"));
        addToShop(ItemDatabase.Instance.CreateItem("JarOfVinegar"));

        // Both blocks apply at level 10 and above, giving nine items in total.
        if (myNPC.Level >= 5)
        {
            addToShop(ItemDatabase.Instance.CreateItem("Pork"));
            addToShop(ItemDatabase.Instance.CreateItem("Milk"));
        }

        if (myNPC.Level >= 10)
        {
            addToShop(ItemDatabase.Instance.CreateItem("Fish"));
        }
    }

}
