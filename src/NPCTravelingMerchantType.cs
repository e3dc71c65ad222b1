/*
 * Merchant with a stage from 0 to 9, kept in a world variable; a higher stage means better stock
 * and lower prices. OnInit reads the stage from the variable "Level" plus the NPC's name ID.
 * IncreaseStage raises it, announces the change globally, closes upgrade windows opened from this
 * NPC and writes the stage back. fillItemList always lists potions and repair kits by NPC level,
 * then adds random weapons, offhands and class equipment whose count and rarity grow with the
 * stage, plus amulets and rings at the top stages.
 */
using UnityEngine;

[FactoryObject("TravelingMerchant")]
public class NPCTravelingMerchantType : NPCMerchantType
{
    /// <summary>
    /// Reset at the start of each fillItemList; counts magic items that pass through
    /// internAddToShop.
    /// </summary>
    private int m_magicAmount;

    public NPCTravelingMerchantType(string name) : base(name)
    {
    }

    public override float PriceFactor
    {
        get
        {
            // Stage 0 gives 1.3; stage 9 gives 1.3 - 0.45 = 0.85.
            return 1.3f - (MyStage * 0.05f);
        }
    }

    private bool canUpgrade
    {
        get
        {
            // The upgrade option is only offered below stage 9.
            return MyStage < 9;
        }
    }

    /// <summary>
    /// Set from the world variable, clamped to 0..9, and raised by IncreaseStage.
    /// </summary>
    public byte MyStage { get; private set; }

    protected override void fillItemList()
    {
        m_magicAmount = 0;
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

        // Only the lowest mana potion tier is sold here.
        addToShop(ItemDatabase.Instance.CreateItem("ManaPotion0"));

        addToShop(ItemDatabase.Instance.CreateItem("RepairKit0"));
        // A level 10 NPC lists repair kits 0 and 2, since kit 2 unlocks at level 5 and kit 1 at
        // 15.
        if (myNPC.Level >= 15)
            addToShop(ItemDatabase.Instance.CreateItem("RepairKit1"));
        if (myNPC.Level >= 5)
            addToShop(ItemDatabase.Instance.CreateItem("RepairKit2"));
        if (myNPC.Level >= 20)
            addToShop(ItemDatabase.Instance.CreateItem("RepairKit3"));
        if (myNPC.Level >= 25)
            addToShop(ItemDatabase.Instance.CreateItem("RepairKit4"));
        if (myNPC.Level >= 40)
            addToShop(ItemDatabase.Instance.CreateItem("RepairKit5"));

        // From stage 2 each weapon type is always listed; below that each has a 50% chance. The
        // offhands below use stage 3 instead.
        if (MyStage >= 2 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setWeaponType(EWeaponType.Sword))));
        if (MyStage >= 2 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setWeaponType(EWeaponType.Bow))));
        if (MyStage >= 2 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setWeaponType(EWeaponType.Scepter))));

        if (MyStage >= 3 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setOffhandType(EOffhandType.Shield))));
        if (MyStage >= 3 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setOffhandType(EOffhandType.Quiver))));
        if (MyStage >= 3 || Random.value < 0.5f)
            internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setOffhandType(EOffhandType.LuckyCharm))));

        // Two items per equipment class, or three from stage 4: 6 or 9 class items in total.
        int amountClassStuff = 2 + (MyStage >= 4 ? 1 : 0);
        for (int cl = 1; cl <= 3; cl++)
        {
            for (int i = 0; i < amountClassStuff; i++)
            {
                // From stage 6, the last class-3 item is forced to magic rarity if no magic item
                // has been counted so far; every other item gets the stage-based roll.
                if (MyStage >= 6 && cl == 3 && i == amountClassStuff - 1 && m_magicAmount == 0)
                    internAddToShop(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot((EEquipmentSlot)Random.Range(0, 5)).setEquipmentClass((EEquipmentClass)cl).setRarity(EItemRarity.Magic)));
                else
                    internAddToShop(EquipmentGenerator.create(setRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot((EEquipmentSlot)Random.Range(0, 5)).setEquipmentClass((EEquipmentClass)cl))));
            }
        }

        // Stage 8 adds one amulet. Stage 9 adds two amulets and two rings.
        int amountManAndRings = 1 + (MyStage >= 9 ? 1 : 0);
        if (MyStage > 7)
        {
            for (int i = 0; i < amountManAndRings; i++)
            {
                // Added through addToShop directly, so these do not count toward m_magicAmount.
                // getRareChance is 0 below stage 10, so at stages 8 and 9 they come out magic.
                addToShop(EquipmentGenerator.create(internSetRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot(EEquipmentSlot.Amulet).setRarity(EItemRarity.Magic), getRareChance(), EItemRarity.Rare, EItemRarity.Magic)));
            }
        }
        if (MyStage > 8)
        {
            for (int i = 0; i < amountManAndRings; i++)
            {
                addToShop(EquipmentGenerator.create(internSetRarity(new EquipmentGenerator.ItemTemplate().setLevel(myNPC.Level).setSlot(EEquipmentSlot.Ring).setRarity(EItemRarity.Magic), getRareChance(), EItemRarity.Rare, EItemRarity.Magic)));
            }
        }
    }

    private void internAddToShop(ItemBase item)
    {
        // Null items from the generator are dropped before counting.
        if (item == null)
            return;
        if (item.Rarity == EItemRarity.Magic)
            m_magicAmount++;
        addToShop(item);
    }

    private EquipmentGenerator.ItemTemplate setRarity(EquipmentGenerator.ItemTemplate template)
    {
        // Below stage 5, every rolled item is common.
        if (MyStage < 5)
            return template.setRarity(EItemRarity.Common);
        else
        {
            // The rare roll comes first, and the magic roll only follows if that leaves the item
            // common. At stage 7 the magic chance is 0.1 + 2*0.08 = 0.26.
            internSetRarity(template, getRareChance(), EItemRarity.Rare, EItemRarity.Common);
            if (template.ItemRarity is EItemRarity.Common)
                internSetRarity(template, getMagicChance(), EItemRarity.Magic, EItemRarity.Common);
        }
        return template;
    }

    private EquipmentGenerator.ItemTemplate internSetRarity(EquipmentGenerator.ItemTemplate template, float chance, EItemRarity possibleRarity, EItemRarity elseRarity)
    {
        // A chance of zero or less always gives elseRarity.
        if (chance > 0 && Random.value < chance)
            return template.setRarity(possibleRarity);
        return template.setRarity(elseRarity);
    }

    private float getMagicChance()
    {
        if (MyStage < 5)
            return 0;
        // Stage 5 gives 0.1; stage 9 gives 0.1 + 4*0.08 = 0.42.
        return 0.1f + (MyStage - 5) * 0.08f;
    }

    private float getRareChance()
    {
        if (MyStage < 10)
            return 0;
        // Nonzero only from stage 10.
        return 0.1f;
    }

    protected override bool InteractLastLine(Player p)
    {
        // With an empty item list the lines advance as usual. Otherwise the options are shop,
        // upgrade and close, or at stage 9 shop and close, where close keeps option key 2 in both
        // cases.
        if (itemList.Length == 0)
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getTalkingLine(p, true), p.Position));
        else if (canUpgrade)
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getCurrentText(p),
                new string[] { getTalkOption(p, 0), getTalkOption(p, 1), getTalkOption(p, 2) },
                new ushort[] { TextIcon.INTERFACE_SHOP, TextIcon.INTERFACE_UPGRADE, TextIcon.INTERFACE_CLOSE }, p.Position, OnTalkAnswer));
        else
            BaseManager<TalkingWindowManager>.Instance.OpenWindowFor(p, new TalkingWindowManager.TalkingConfig(getTalkingHeader(), getCurrentText(p),
                new string[] { getTalkOption(p, 0), getTalkOption(p, 2) },
                new ushort[] { TextIcon.INTERFACE_SHOP, TextIcon.INTERFACE_CLOSE }, p.Position, OnTalkAnswer));
        return true;
    }

    private string[] getCurrentText(Player p)
    {
        // Shows the current line together with a stage line key, such as "Level3".
        return new string[] { getTalkingLine(p, false), getTalkingLine("Level" + MyStage) };
    }

    private void OnTalkAnswer(Player p, int answer)
    {
        BaseManager<TalkingWindowManager>.Instance.CloseWindowFor(p);
        if (answer == 0)
            OpenShop(p);
        else if (canUpgrade && answer == 1)
        {
            // Reached only when canUpgrade is true, so the upgrade window cannot open at stage 9
            // from this answer.
            BaseManager<UpgradeWindowManager>.Instance.OpenWindowFor(p, new UpgradeWindowManager.UpgradeConfig(getTalkingHeader(), WindowUpgrade.UpgradeType.TravelingMerchant, this, p.Position));
        }
    }

    protected override void OnInit()
    {
        int result;
        TalDoriaWorldGen.getWorldVarInt("Level" + myNPC.getNameID(), out result);
        // Clamping to 0..9 before the byte cast keeps out-of-range stored values from wrapping.
        MyStage = (byte)Mathf.Max(0, Mathf.Min(9, result));
    }

    public void IncreaseStage()
    {
        // No cap is checked here; the upgrade option itself is only offered while canUpgrade is
        // true.
        MyStage++;

        ScreenAnnouncement.Instance.beginAnnouncementCreation();
        ScreenAnnouncement.Instance.setAnnouncementToGlobal();
        ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("SAMessage.TravelingMerchantUpgrade").addValue(myNPC.getNameID(), LngTextToken.EKeyType.NPCName));
        ScreenAnnouncement.Instance.endAnnouncementCreation();

        // Closes upgrade windows tied to this NPC so none stays open from the old stage.
        BaseManager<UpgradeWindowManager>.Instance.CloseAllWindowFrom(this);

        // Writes to the same variable OnInit reads, so the new stage persists.
        TalDoriaWorldGen.setWorldVar("Level" + myNPC.getNameID(), (int)MyStage);
    }
}
