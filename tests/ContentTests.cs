/*
 * Tests that boot the game harness and check its content: a new character's starter kit, lookups
 * of unknown IDs in the item, skill, recipe and mob databases, a character database save and
 * reload (including the separate world copy and a corrupted entry), and localized text per
 * language. Every test calls Harness.Boot first, so the BaseManager singletons it reads are set
 * up. SkillIDs reads a character's skill stream in the order it is laid out: a count, then for
 * each skill an ID followed by its level data.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ContentTests
    {
        // As CharacterCreationScreen starts one.
        static DBCharacter NewCharacter(EPlayerClass cls, ESkilltree tree, bool hardcore = false)
        {
            // The name is empty and every colour but one is white. The hardcore flag goes straight
            // to DBCharacter, which marks the ID as the first test checks.
            return new DBCharacter(new CharacterCustomizationToken(string.Empty, ESpeciesGender.Male, Color.white, Color.white,
                CUtils.HexToColor("F2B8D3"), Color.white, 0, EPlayerSpecies.Human, cls, tree), hardcore);
        }

        static string[] SkillIDs(DBCharacter c)
        {
            MemoryStream ms = c.Values.SkillData;
            int n = ms.ReadFromStreamInt();
            string[] ids = new string[n];
            // A fresh skill object is created for each ID only so DeserializeLevel consumes that
            // skill's level bytes. Without it, the next ReadFromStreamString would start inside
            // the level data.
            for (int i = 0; i < n; i++) { ids[i] = ms.ReadFromStreamString(); BaseManager<SkillDatabase>.Instance.CreateSkill(ids[i]).DeserializeLevel(ms); }
            return ids;
        }

        [Fact]
        public void NewCharacterGetsStarterItemsSkillAndQuests()
        {
            Harness.Boot();
            DBCharacter knight = NewCharacter(EPlayerClass.Knight, ESkilltree.Paladin);

            // A Knight/Paladin starts with 5 HealPotion0, a sword, only the Evade skill, and the
            // potion on action bar slot 0. The potion's skill ID equals its item ID.
            Assert.Equal(5, knight.Backpack.CountItem("HealPotion0"));
            ItemConsumable potion = (ItemConsumable)knight.Backpack.FindItem("HealPotion0").Item;
            Assert.Equal("HealPotion0", potion.Skill.ID);
            Assert.Equal(EWeaponType.Sword, ((ItemWeapon)knight.Equipment.getEquipment(EEquipmentSlot.MainHand)).WeaponType);
            Assert.Equal(new[] { "Evade" }, SkillIDs(knight));
            Assert.Equal("iHealPotion0", knight.Values.getActionBarData(0));
            Assert.Equal(QuestManager.getTutorialList(), knight.Values.QuestList.Select(q => q.ID).ToArray());
            Assert.Equal(1, knight.Values.Level);

            // The class picks the starting weapon: Mage gets a scepter and Archer a bow.
            Assert.Equal(EWeaponType.Scepter, ((ItemWeapon)NewCharacter(EPlayerClass.Mage, ESkilltree.Wizard).Equipment.getEquipment(EEquipmentSlot.MainHand)).WeaponType);
            Assert.Equal(EWeaponType.Bow, ((ItemWeapon)NewCharacter(EPlayerClass.Archer, ESkilltree.Hunter).Equipment.getEquipment(EEquipmentSlot.MainHand)).WeaponType);
            DBCharacter hardcore = NewCharacter(EPlayerClass.Knight, ESkilltree.Paladin, true);
            Assert.EndsWith("hm", hardcore.getID(false));
            // Two characters built from identical input get different IDs, so the ID does not come
            // from class and skill tree alone.
            Assert.NotEqual(knight.getID(false), NewCharacter(EPlayerClass.Knight, ESkilltree.Paladin).getID(false));
        }

        [Fact]
        public void UnknownIDsGiveNullAndNoPrice()
        {
            Harness.Boot();
            ItemDatabase items = BaseManager<ItemDatabase>.Instance;
            Assert.Null(items.CreateItem("NoSuchItem"));
            Assert.False(items.HasItem("NoSuchItem"));
            Assert.Equal(0u, items.getBuyPriceForItem("NoSuchItem"));
            // Container is a known item, yet it has a sell price of 0.
            Assert.Equal(0u, items.getSellPriceForItem("Container"));
            Assert.Null(BaseManager<SkillDatabase>.Instance.CreateSkill("NoSuchSkill"));
            Assert.Null(BaseManager<RecipeDatabase>.Instance.getRecipe("NoSuchRecipe"));
            // Both SpawnMob overloads give null for an unknown mob: with the trailing string
            // argument and without it.
            Assert.Null(BaseManager<MobDatabase>.Instance.SpawnMob(string.Empty, Vector3.zero, 1, EMobStage.Normal, 1f, 0, string.Empty));
            Assert.Null(BaseManager<MobDatabase>.Instance.SpawnMob("NoSuchMob", Vector3.zero, 1, EMobStage.Normal, 1f, 0));
            Assert.Null(BaseManager<MobDatabase>.Instance.getOneSimilarMobName("NoSuchMob"));

            // A known item is a new object each time, with the prices that the price lookups give,
            // and so is every recipe's ingredient and (upgrade or item) result.
            ItemBase a = items.CreateItem("ManaPotion3"), b = items.CreateItem("ManaPotion3");
            Assert.NotSame(a, b);
            Assert.Equal(items.getBuyPriceForItem("ManaPotion3"), a.BuyPrice);
            Assert.Equal(items.getSellPriceForItem("ManaPotion3"), a.SellPrice);
            Assert.True(a.BuyPrice > items.CreateItem("ManaPotion0").BuyPrice);
            // "%%" lists every item. An item that costs anything to buy must sell for more than 0.
            Assert.All(items.getSimilarItemNames("%%"), id => Assert.True(items.getBuyPriceForItem(id) == 0 || items.getSellPriceForItem(id) > 0, id + " cannot be sold"));
            foreach (BaseRecipe r in BaseManager<RecipeDatabase>.Instance.AllRecipes)
            {
                Assert.All(r.ListIngredients, i => Assert.True(items.HasItem(i.Name), r.ID + " needs " + i.Name));
                // The result of a RandomEquipmentRecipe is not checked against the item database.
                if (!(r is RandomEquipmentRecipe)) Assert.True(items.HasItem(r.Result.Name), r.ID);
            }
            // The pattern match ignores case: the lower-case "alpotion" finds HealPotion0 and
            // HealPotion1 first.
            Assert.Equal(new[] { "HealPotion0", "HealPotion1" }, items.getSimilarItemNames("%alpotion_").Take(2).ToArray());
        }

        [Fact]
        public void SavedCharacterLoadsWithItsValues()
        {
            Harness.Boot();
            CharacterDatabase db = BaseManager<CharacterDatabase>.Instance;
            int changes = 0;
            // This counts OnCharacterChanged events. Adding the character raises exactly one.
            db.OnCharacterChanged += (s, e) => changes++;
            DBCharacter c = NewCharacter(EPlayerClass.Archer, ESkilltree.Hunter);
            c.Customization.Name = "Robin";
            c.Values.Level = 12; c.Values.Gold = 345; c.Values.XP = 678;
            c.Backpack.AddItem(new CountedItem(BaseManager<ItemDatabase>.Instance.CreateItem("Wood2Plank"), 7));
            c.LastPosition = new Vector3(10f, 20f, 30f);
            db.Add(c);
            Assert.Equal(1, changes);
            db.Save();
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, CGlobals.SAVE_CHARACTER_DATABASE)));

            // A new run reads the file again.
            CharacterDatabase.createInstance();
            db = BaseManager<CharacterDatabase>.Instance;
            db.OnCharacterChanged += (s, e) => changes++;
            Assert.Equal(1, db.CharacterCount);
            DBCharacter loaded = db.getCharacter(0);
            Assert.NotSame(c, loaded);
            Assert.Equal(c.getID(false), loaded.getID(false));
            Assert.Equal("Robin", loaded.Customization.Name);
            Assert.Equal(EPlayerClass.Archer, loaded.Customization.MyClass);
            Assert.Equal(new uint[] { 12, 345, 678 }, new uint[] { loaded.Values.Level, loaded.Values.Gold, loaded.Values.XP });
            // The starter potions load back beside the 7 added planks. Loading also restores each
            // consumable's skill.
            Assert.Equal(5, loaded.Backpack.CountItem("HealPotion0"));
            Assert.Equal(7, loaded.Backpack.CountItem("Wood2Plank"));
            Assert.NotNull(((ItemConsumable)loaded.Backpack.FindItem("HealPotion0").Item).Skill);
            Assert.Equal(EWeaponType.Bow, ((ItemWeapon)loaded.Equipment.getEquipment(EEquipmentSlot.MainHand)).WeaponType);
            Assert.Equal(new Vector3(10f, 20f, 30f), loaded.LastPosition);
            Assert.Equal(new[] { "Evade" }, SkillIDs(loaded));

            // The world keeps its own copy: a new start until it is saved, then the saved values.
            Uniblocks.Engine.SetWorldName(loaded.getID(false));
            // The world name is set to the character ID and the seed is read before the world copy
            // is loaded.
            Uniblocks.Engine.GetSeed();
            // Until SaveWorldCharacter runs, the world copy is a fresh level-1 character. After
            // saving it has level 12, is not local, and keeps the same getID(true).
            Assert.Equal(1, db.LoadWorldCharacter(loaded).Values.Level);
            db.SaveWorldCharacter(loaded);
            DBCharacter world = db.LoadWorldCharacter(loaded);
            Assert.Equal(12, world.Values.Level);
            Assert.False(world.IsLocalCharacter);
            Assert.Equal(loaded.getID(true), world.getID(true));

            // A character whose data no longer matches its hash is left out; the next one still loads.
            DBCharacter other = NewCharacter(EPlayerClass.Mage, ESkilltree.Wizard);
            MemoryStream ms = new MemoryStream();
            // This builds a database stream by hand in the layout the file uses: a count of 2,
            // then each serialized character.
            ms.WriteToStream(2);
            loaded.Serialize(ms);
            other.Serialize(ms);
            byte[] raw = ms.ToArray();
            int at = raw.AsSpan().IndexOf("Robin"u8.ToArray());
            // "Robin" is at offsets at..at+4, so at+4 is the final 'n'. Changing it to 'x' leaves
            // the stored name out of step with its hash.
            raw[at + 4] = (byte)'x';
            BaseManager<SGDataManager>.Instance.SaveSavegameData(CGlobals.SAVE_CHARACTER_DATABASE, true, null, new MemoryStream(raw));
            changes = 0;
            // Reload raises one change event, and only the intact mage survives.
            db.Reload();
            Assert.Equal(1, changes);
            Assert.Equal(1, db.CharacterCount);
            Assert.Equal(other.getID(false), db.getCharacter(0).getID(false));
        }

        [Fact]
        public void KeysReadInEachLanguageAndAMissingKeyShowsItself()
        {
            Harness.Boot();
            SGLocalizationManager lng = BaseManager<SGLocalizationManager>.Instance;
            Assert.Equal("Yes", UIManager.GetLngInterface("Yes"));
            Assert.Equal("Healing Potion, Tier 1", UIManager.GetLngItem("HealPotion0.Name"));
            Assert.Equal("English", lng.getLanguage("Generic", "Language"));
            // Setting CurrentLanguage changes what every later lookup returns.
            lng.CurrentLanguage = SGLocalizationManager.ELanguages.DE;
            Assert.Equal("Ja", UIManager.GetLngInterface("Yes"));
            Assert.Equal("Heiltrank, Stufe 1", UIManager.GetLngItem("HealPotion0.Name"));
            Assert.Equal("Deutsch", lng.getLanguage("Generic", "Language"));
            Assert.Equal("Strg", UIManager.GetLngConfig("MCtrl"));
            // A missing key comes back as language, category and key joined by '|' inside angle
            // brackets, and hasLanguage reports it as absent.
            Assert.Equal("<DE|Interface|NoSuchKey>", UIManager.GetLngInterface("NoSuchKey"));
            Assert.False(lng.hasLanguage("Interface", "NoSuchKey"));
        }
    }
}
