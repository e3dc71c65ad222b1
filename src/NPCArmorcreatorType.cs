/*
 * Fills an armor merchant's shop with random common equipment at the NPC's level: three or four
 * items in random slots for each equipment class 1 to 3.
 */
using UnityEngine;

[FactoryObject("Armorcreator")]
public class NPCArmorcreatorType : NPCMerchantType
{
    public NPCArmorcreatorType(string name)
        : base(name)
    {
    }

    protected override void fillItemList()
    {
        for (int cl = 1; cl <= 3; cl++)
        {
            // Unity's integer Random.Range excludes the max, so this yields 3 or 4, and the slot
            // cast below yields 0 to 4.
            int amount = Random.Range(3, 5);
            for (int i = 0; i < amount; i++)
            {
                addToShop(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot((EEquipmentSlot)Random.Range(0, 5)).setEquipmentClass((EEquipmentClass)cl).setRarity(EItemRarity.Common)));
            }
        }
    }
}
