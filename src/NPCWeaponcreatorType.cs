/*
 * Fills a weapon merchant's shop with common weapons at the NPC's level: two or three weapons of
 * each weapon type 1 to 3.
 */
using UnityEngine;

[FactoryObject("Weaponcreator")]
public class NPCWeaponcreatorType : NPCMerchantType
{
    public NPCWeaponcreatorType(string name)
        : base(name)
    {
    }

    protected override void fillItemList()
    {
        for (int cl = 1; cl <= 3; cl++)
        {
            // Unity's integer Random.Range excludes 4, so each type gets 2 or 3 items.
            int amount = Random.Range(2, 4);
            for (int i = 0; i < amount; i++)
            {
                addToShop(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setWeaponType((EWeaponType)cl).setRarity(EItemRarity.Common)));
            }
        }
    }
}
