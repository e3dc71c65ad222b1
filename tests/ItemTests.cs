/*
 * Item, trade, crafting and NPC behaviour is checked against a fully booted game. Each fact starts
 * a fresh hosted game through Harness (new data folder, reset statics, fixed random seed; facts
 * never run in parallel). It then drives the game in two ways: direct calls on the player such as
 * receiveItem, swapItems or changeGold, and typed input through Host.Player.Execute ("click",
 * "drag", "key", "type"). Frames are then run so the game's own loop carries out the effects. The
 * helpers below build items (Item from the database, Gear from the generator), find and click
 * backpack cells, spawn NPCs or walk to a POI's NPC, and answer talking windows. A player must
 * already be hosted before Gear, Npc or the slot helpers are used, because they read the current
 * player or its UI.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class ItemTests
    {
        [Fact]
        public void GeneratorsMakeEquipmentGemsAndResourcesFromTheDatabase()
        {
            Harness.Boot();
            // Boot already seeded the generator; reseeding here fixes the rolls of this loop on
            // their own, so the thirty generated pieces are the same each run.
            UnityEngine.Random.InitState(7);
            // Thirty rolls cover the random choices inside the generator (weapon type, stats,
            // prices) rather than one lucky draw.
            for (int i = 0; i < 30; i++)
            {
                // The cast doubles as a check: a main-hand template must yield an ItemWeapon,
                // otherwise the cast throws and the fact fails.
                var sword = (ItemWeapon)EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(12).setRarity(EItemRarity.Rare).setSlot(EEquipmentSlot.MainHand).setPreferredClass(ESkilltree.Paladin));
                Assert.Equal(EItemRarity.Rare, sword.Rarity);
                Assert.Equal(12, sword.LevelRequirement);
                Assert.NotEqual(EWeaponType.None, sword.WeaponType);
                Assert.True(sword.MaxDamage >= sword.MinDamage && sword.MinDamage > 0);
                // A freshly generated piece is bought dearer than it is sold and starts at full
                // durability.
                Assert.True(sword.BuyPrice > sword.SellPrice && sword.Durability == sword.MaxDurability);
                // The template asks for Junk but sets a minimum of Magic; the assertion below
                // shows the minimum wins and raises the rarity.
                var helm = (ItemEquipment)EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(30).setRarity(EItemRarity.Junk).setMinRarity(EItemRarity.Magic).setSlot(EEquipmentSlot.Head));
                Assert.Equal(EItemRarity.Magic, helm.Rarity);
                // Every generated head piece carries an armor factor of at least 1.
                Assert.True(helm.GetStat(EStatType.Armorfactor).Value >= 1f);
            }

            // Dust yields the ID ending in 0, and the combined Stone | Crystal flags yield the ID
            // ending in 2.
            Assert.Equal("Ruby0", GemGenerator.create(EGemType.Ruby, EGemStage.Dust, 1, 0f).ID);
            Assert.Equal("Onyx2", GemGenerator.create(EGemType.Onyx, EGemStage.Stone | EGemStage.Crystal, 1, 0f).ID);
            // The digit in a resource ID follows the level passed in: level 15 gives tier 1, level
            // 3 gives tier 0 and level 45 gives tier 4.
            Assert.Equal("Metal1Ore", ResourceGenerator.create(EResourceType.Metal, EResourceCategory.BaseStage, 15, 0f).ID);
            Assert.Equal("Wood0Plank", ResourceGenerator.create(EResourceType.Wood, EResourceCategory.CraftingStage, 3, 0f).ID);
            // Only fabric has an additional stage: other types fall back to the base stage.
            Assert.Equal("Fabric4Thread", ResourceGenerator.create(EResourceType.Fabric, EResourceCategory.AdditionalStage, 45, 0f).ID);
            // With both flags set on a type that has no additional stage, the base-stage item is
            // the expected result.
            Assert.Equal("Leather4Scrap", ResourceGenerator.create(EResourceType.Leather, EResourceCategory.AdditionalStage | EResourceCategory.BaseStage, 45, 0f).ID);
        }

        // A hosted game whose player has landed (crafting is cancelled and windows close on any move).
        static global::Player Game()
        {
            global::Player p = Harness.HostGame();
            // Sixty frames after hosting are enough here for the player to have landed, so later
            // position changes count as moves.
            Host.Player.RunFrames(60);
            return p;
        }

        /// <summary>
        /// Each call creates a new instance, so prices read through Item(id) in the shop facts come
        /// from an unowned copy.
        /// </summary>
        static ItemBase Item(string id) => ItemDatabase.Instance.CreateItem(id);

        // A piece the player's class can wear.
        static ItemEquipment Gear(EEquipmentSlot slot, EItemRarity rarity = EItemRarity.Common) =>
            (ItemEquipment)EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(1).setRarity(rarity).setSlot(slot)
                .setEquipmentClass(EntityManager.getCurrentPlayer().EquipmentClass).setPreferredClass(ESkilltree.Paladin));

        [Fact]
        public void ReceivedItemsStackEquipIntoFreeSlotsAndStopWhenTheBackpackIsFull()
        {
            global::Player p = Harness.HostGame();
            var added = new System.Collections.Generic.List<string>();
            // The handler records the ID of every item the player gets, in order, including one
            // that goes straight into an equipment slot.
            p.OnItemChanged += (s, e) => added.Add(e.Item.Item.ID);
            ItemEquipment helm = Gear(EEquipmentSlot.Head), helm2 = Gear(EEquipmentSlot.Head);
            // The head slot is empty at start, so the first helm is equipped on receipt rather
            // than stored.
            Assert.True(p.receiveItem(new CountedItem(helm, 1), ECauseReason.Collected));
            Assert.Same(helm, p.Equipment.getEquipment(EEquipmentSlot.Head));
            // With the head slot taken, the second helm is still accepted but lands in the
            // backpack while the first stays worn.
            Assert.True(p.receiveItem(new CountedItem(helm2, 1), ECauseReason.Collected));
            Assert.Same(helm, p.Equipment.getEquipment(EEquipmentSlot.Head));
            Assert.True(p.Backpack.ContainsItem(helm2));

            // Used slots are counted as usable minus empty ones, so the next assertions can
            // measure how many cells the purchase took.
            int potions = p.Backpack.CountItem("HealPotion0"), used = p.Backpack.UseableSlots - p.Backpack.EmptySlots;
            Assert.True(p.receiveItem(new CountedItem(Item("HealPotion0"), 30), ECauseReason.Buy));
            Assert.Equal(potions + 30, p.Backpack.CountItem("HealPotion0"));
            // Worked numbers: the character starts with 5 potions and a stack holds 20 (see the
            // stacking fact). So 15 of the 30 fill the existing stack and the other 15 take one
            // new cell, giving used + 1.
            Assert.Equal(used + 1, p.Backpack.UseableSlots - p.Backpack.EmptySlots);
            Assert.Equal(new[] { helm.ID, helm2.ID, "HealPotion0" }, added);

            while (p.Backpack.EmptySlots > 0) Assert.True(p.receiveItem(new CountedItem(Item("Wood0Log"), 50), ECauseReason.Collected));
            // Once no cell is empty, a new item is refused and receiveItem returns false.
            Assert.False(p.receiveItem(new CountedItem(Item("Apple"), 1), ECauseReason.Collected));
            Assert.False(p.Backpack.ContainsItem("Apple"));
            uint gold = p.Gold;
            // Money is paid into Gold and not stored as an item, so it is accepted even with a
            // full backpack.
            Assert.True(p.receiveItem(new CountedItem(new ItemMoney("Gold", 25), 1), ECauseReason.Collected));
            Assert.Equal(gold + 25, p.Gold);
        }

        /// <summary>
        /// A backpack cell is found by its active object name "Cell" plus the slot index, and its
        /// UISlotInventory child is the clickable slot.
        /// </summary>
        static UISlotInventory BackpackSlot(int id) => Host.Player.FindActive("Cell" + id).GetComponentInChildren<UISlotInventory>();

        /// <summary>
        /// The click command names the slot as PointerTests renders it and adds the button in lower
        /// case, e.g. "middle" or "right".
        /// </summary>
        static void ClickSlot(UISlotBase slot, PointerEventData.InputButton button) =>
            Host.Player.Execute("click " + PointerTests.Typed(slot.gameObject) + " " + button.ToString().ToLowerInvariant());

        [Fact]
        public void BackpackStacksOverflowSplitsHalfAndTakesGearOnlyInItsSlot()
        {
            global::Player p = Harness.HostGame();
            // The first 40 cells are emptied so the slot numbers used below hold nothing else.
            for (int i = 0; i < 40; i++) p.Backpack.RemoveItemStackAt(i);
            p.Backpack.setItem(new SlotItem(0, Item("HealPotion0"), 15));
            p.Backpack.setItem(new SlotItem(1, Item("HealPotion0"), 8));
            // Without splitting, moving 8 onto 15 fills the target to the cap of 20; the remaining
            // 8 - 5 = 3 stay in slot 1.
            Assert.True(p.swapItems(EInventoryType.Backpack, 1, EInventoryType.Backpack, 0, false));
            Assert.Equal(20, p.Backpack.getItemFromSlot(0).Count);
            Assert.Equal(3, p.Backpack.getItemFromSlot(1).Count);
            // With the split flag, half of the 20 moves: 10 stay in slot 0 and 10 go into the
            // empty slot 5.
            Assert.True(p.swapItems(EInventoryType.Backpack, 0, EInventoryType.Backpack, 5, true));
            Assert.Equal(10, p.Backpack.getItemFromSlot(0).Count);
            Assert.Equal(10, p.Backpack.getItemFromSlot(5).Count);
            // Moving onto an empty cell without splitting takes the whole stack and leaves the
            // source null.
            Assert.True(p.swapItems(EInventoryType.Backpack, 5, EInventoryType.Backpack, 7, false));
            Assert.Null(p.Backpack.getItemFromSlot(5));
            Assert.Equal(10, p.Backpack.getItemFromSlot(7).Count);
            // The cell's displayed amount is refreshed only after a frame has run.
            Host.Player.RunFrames(1);
            Assert.Equal(10, BackpackSlot(7).Amount);

            ItemEquipment boots = Gear(EEquipmentSlot.Feet);
            p.Backpack.setItem(new SlotItem(2, boots, 1));
            // Boots are refused by the head slot, and in the next line a potion is refused by the
            // feet slot; only the matching slot takes the piece.
            Assert.False(p.swapItems(EInventoryType.Backpack, 2, EInventoryType.Equipment, (int)EEquipmentSlot.Head, false));
            Assert.False(p.swapItems(EInventoryType.Backpack, 0, EInventoryType.Equipment, (int)EEquipmentSlot.Feet, false));
            Assert.True(p.swapItems(EInventoryType.Backpack, 2, EInventoryType.Equipment, (int)EEquipmentSlot.Feet, false));
            Assert.Same(boots, p.Equipment.getEquipment(EEquipmentSlot.Feet));
            Assert.Null(p.Backpack.getItemFromSlot(2));
        }

        [Fact]
        public void MiddleClickDestroysOrDropsTheChosenAmountAfterConfirmation()
        {
            global::Player p = Harness.HostGame();
            // The character starts with 5 potions in one stack, which the assertion below
            // confirms.
            int slot = p.Backpack.getItemSlot("HealPotion0");
            Assert.Equal(5, p.Backpack.CountItem("HealPotion0"));
            // Ctrl held during the middle click is the variant that destroys: after it no
            // WorldDrop is left, as the single drop checked at the end shows.
            Host.Player.Execute("down LeftControl");
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Middle);
            Host.Player.Execute("up LeftControl");
            Assert.True(WindowNumberRequest.Instance.IsShowing);
            // The amount request starts at the whole stack; two clicks on the "less" button bring
            // 5 down to 3, so 2 remain after confirming.
            Host.Player.Execute("click BtnLess");
            Host.Player.Execute("click BtnLess");
            Host.Player.Execute("click BtnNumberOK");
            Host.Player.Execute("click BtnYes");
            Host.Player.RunFrames(2);
            Assert.Equal(2, p.Backpack.CountItem("HealPotion0"));

            // A plain middle click asks for the amount too; answering No to the confirmation
            // leaves the stack as it was.
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Middle);
            Host.Player.Execute("click BtnNumberOK");
            Host.Player.Execute("click BtnNo");
            Assert.Equal(2, p.Backpack.CountItem("HealPotion0"));
            // Confirming the plain middle click with the full amount drops both potions into the
            // world as one WorldDrop.
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Middle);
            Host.Player.Execute("click BtnNumberOK");
            Host.Player.Execute("click BtnYes");
            Host.Player.RunFrames(2);
            Assert.False(p.Backpack.ContainsItem("HealPotion0"));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WorldDrop>());
        }

        [Fact]
        public void RightClickEquipsSwappingTheOldPieceBackAndRepairKitsMendOnlyTheirRarity()
        {
            global::Player p = Harness.HostGame();
            ItemEquipment helm = Gear(EEquipmentSlot.Head), helm2 = Gear(EEquipmentSlot.Head);
            // The first helm is worn on receipt and the second goes to the backpack, as in the
            // receiving fact.
            p.receiveItem(new CountedItem(helm, 1), ECauseReason.Collected);
            p.receiveItem(new CountedItem(helm2, 1), ECauseReason.Collected);
            Host.Player.RunFrames(1);
            int slot = p.Backpack.getUniqueItemSlot(helm2);
            // Right-clicking a helm in the backpack wears it and puts the previously worn helm
            // into the same cell.
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Right);
            Assert.Same(helm2, p.Equipment.getEquipment(EEquipmentSlot.Head));
            Assert.Equal(slot, p.Backpack.getUniqueItemSlot(helm));
            // Unequipping moves the worn helm back into the backpack and empties the slot.
            Assert.True(p.unequipItem(EEquipmentSlot.Head));
            Assert.False(p.Equipment.hasEquipped(EEquipmentSlot.Head));
            Assert.True(p.Backpack.ContainsItem(helm2));
            Assert.True(p.equipItem(helm, false));

            ItemEquipment magic = Gear(EEquipmentSlot.Feet, EItemRarity.Magic);
            p.receiveItem(new CountedItem(magic, 1), ECauseReason.Collected);
            // The loss is a fraction of maximum durability rounded up: with a maximum of 95,
            // ceil(9.5) = 10 points are lost.
            p.Equipment.reduceDurability(0.1f);
            int lost = helm.MaxDurability - helm.Durability;
            Assert.Equal(Mathf.CeilToInt(helm.MaxDurability * 0.1f), lost);
            Assert.True(magic.Durability < magic.MaxDurability);
            ushort magicDurability = magic.Durability;
            p.receiveItem(new CountedItem(Item("RepairKit0"), 1), ECauseReason.Buy);
            Host.Player.RunFrames(1);
            ClickSlot(BackpackSlot(p.Backpack.getItemSlot("RepairKit0")), PointerEventData.InputButton.Right);
            Host.Player.RunFrames(5);
            Assert.False(p.Backpack.ContainsItem("RepairKit0"));
            // A kit restores at most 25 points: a loss of 10 is fully repaired, while a loss of 30
            // would leave the helm 5 below its maximum.
            Assert.Equal(helm.MaxDurability - Math.Max(0, lost - 25), helm.Durability);
            // The Magic boots keep their reduced durability, because this kit only mends pieces of
            // its own rarity.
            Assert.Equal(magicDurability, magic.Durability);
        }

        [Fact]
        public void PotionHealsOnceAndTheSharedCooldownKeepsTheNextOne()
        {
            global::Player p = Harness.HostGame();
            Host.Player.RunFrames(1);
            // Health is forced to 1 so any healing is visible and the potion is not refused for
            // full health.
            p.HealthStat.CurrentValue = 1f;
            int slot = p.Backpack.getItemSlot("HealPotion0");
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Right);
            Assert.Equal(4, p.Backpack.CountItem("HealPotion0"));
            // The second right-click falls in the shared cooldown, so no potion is consumed.
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Right);
            Assert.Equal(4, p.Backpack.CountItem("HealPotion0"));
            // The health rise shows only after frames have run.
            Host.Player.RunFrames(10);
            Assert.True(p.HealthStat.CurrentValue > 1f);
            // Frames are derived from seconds: with a frame time of 0.02 s this is 55 frames,
            // which is enough for the cooldown to have run out.
            Host.Player.RunFrames((int)(1.1f / PlayerLoopRunner.FrameTime));
            ClickSlot(BackpackSlot(slot), PointerEventData.InputButton.Right);
            Assert.Equal(3, p.Backpack.CountItem("HealPotion0"));
        }

        [Fact]
        public void ActionBarKeepsWhatIsDroppedOnItAndItsHotkeysUseIt()
        {
            global::Player p = Harness.HostGame();
            // The cell name of the potion stack is kept so the same cell can be dragged again
            // later.
            string potions = PointerTests.Cell(p.Backpack.getItemSlot("HealPotion0"));
            // An action slot stores an item as "i" followed by its ID.
            Host.Player.Execute("drag " + potions + " ActionSlot3");
            Assert.Equal("iHealPotion0", p.getActionBarData(3));
            p.HealthStat.CurrentValue = 1f;
            // Execute returns the frames the typed key needs; key Alpha4 triggers action slot 3,
            // so the digit keys map one higher than the slot index.
            Host.Player.RunFrames(Host.Player.Execute("key Alpha4"));
            Host.Player.RunFrames(1);
            Assert.Equal(4, p.Backpack.CountItem("HealPotion0"));

            // Dropped on a taken slot, the two swap places.
            string first = p.getActionBarData(0);
            Assert.NotNull(first);
            // Dragging one filled action slot onto another swaps their contents.
            Host.Player.Execute("drag ActionSlot0 ActionSlot3");
            Assert.Equal(("iHealPotion0", first), (p.getActionBarData(0), p.getActionBarData(3)));
            // Dragging by an offset of 0, -300 ends off the bar and clears the slot.
            Host.Player.Execute("drag ActionSlot0 0 -300");
            Assert.Null(p.getActionBarData(0));
            // The removed potion's object is destroyed and no longer hears the player's cooldowns or the backpack's count.
            Host.Player.Frame();
            // A destroyed Unity object compares equal to null, so any handler whose target is such
            // a UISlotObject still listed in these invocation lists means an unsubscribed listener
            // was left behind.
            Assert.DoesNotContain(p.OnCooldownStarted.GetInvocationList().Concat(UnityEngine.Object.FindObjectsOfType<UISlotObject>()
                .SelectMany(o => o.OnChangedAmount?.GetInvocationList() ?? new Delegate[0])), d => d.Target is UISlotObject o && o == null);
            // Slot 10 is reached with Ctrl held: Alpha1 alone hits the now empty slot 0 and uses
            // nothing, while Ctrl+Alpha1 uses the potion from slot 10.
            Host.Player.Execute("drag " + potions + " ActionSlot10");
            // The cooldown from the earlier potion is waited out first, so a refusal below can
            // only come from the key mapping.
            Host.Player.RunFrames((int)(1.1f / PlayerLoopRunner.FrameTime));
            Host.Player.RunFrames(Host.Player.Execute("key Alpha1"));
            Assert.Equal(4, p.Backpack.CountItem("HealPotion0"));
            Host.Player.Execute("down LeftControl");
            Host.Player.RunFrames(Host.Player.Execute("key Alpha1"));
            Host.Player.Execute("up LeftControl");
            Host.Player.RunFrames(1);
            Assert.Equal(3, p.Backpack.CountItem("HealPotion0"));
        }

        [Fact]
        public void StyleToggleHidesAndShowsAWornPieceAndIsSavedWithTheEquipment()
        {
            global::Player p = Harness.HostGame();
            ItemEquipment helm = Gear(EEquipmentSlot.Head);
            p.receiveItem(new CountedItem(helm, 1), ECauseReason.Collected);
            Host.Player.RunFrames(1);
            // The first click hides the head piece: its style becomes "NONE" and the visual group
            // has no head data.
            Host.Player.Execute("click StyleHead");
            Assert.Equal("NONE", p.Equipment.getStyleID(EEquipmentSlot.Head));
            Assert.Null(p.Equipment.getVisualGroup().getEquipmentData(EEquipmentSlot.Head));
            // Serializing the equipment and reading it into a new container shows the hidden style
            // is part of the saved data.
            var ms = new System.IO.MemoryStream();
            p.Equipment.Serialize(ms);
            ms.Position = 0;
            Assert.Equal("NONE", new ItemEquipmentContainer(ms).getStyleID(EEquipmentSlot.Head));
            // A second click restores the empty style string, and the head piece is drawn again.
            Host.Player.Execute("click StyleHead");
            Assert.Equal("", p.Equipment.getStyleID(EEquipmentSlot.Head));
            Assert.NotNull(p.Equipment.getVisualGroup().getEquipmentData(EEquipmentSlot.Head));
        }

        [Fact]
        public void CraftingTakesIngredientsAndGivesResultAndXPUnlessThePlayerMoves()
        {
            global::Player p = Game();
            p.learnRecipe(RecipeDatabase.Instance.getRecipe("FruitSalad"));
            p.receiveItem(new CountedItem(Item("Apple"), 4), ECauseReason.Collected);
            p.receiveItem(new CountedItem(Item("Orange"), 3), ECauseReason.Collected);
            Host.Player.RunFrames(Host.Player.Execute("click BtnCrafting"));
            Assert.True(WindowCrafting.Instance.IsShowing);
            // The single recipe entry under the first category is the one learned here; Single
            // fails if there are none or more than one.
            UIInterfaceEntry entry = UnityEngine.Object.FindObjectsOfType<UIInterfaceEntry>().Single(e => e.transform.parent.parent == WindowCrafting.Instance.CategoriesParent.GetChild(0));
            ClickSlot(entry.UpgradeSlot, PointerEventData.InputButton.Left);
            Assert.Equal("FruitSalad", WindowCrafting.Instance.ActiveRecipe.ID);
            uint xp = p.CurrentXP;
            // XP is expected to scale with the recipe difficulty, between 32 and 48 times it.
            float d = WindowCrafting.Instance.ActiveRecipe.Difficulty;
            // Crafting runs over time and shows a progress bar until it finishes.
            Host.Player.Execute("click BtnCraft");
            Assert.True(WindowCrafting.Instance.ProgressBar.activeSelf);
            // About three seconds of frames finish one salad, which takes two apples and two
            // oranges (4 to 2 and 3 to 1).
            Host.Player.RunFrames((int)(3.1f / PlayerLoopRunner.FrameTime));
            Assert.Equal(1, p.Backpack.CountItem("FruitSalad"));
            Assert.Equal(2, p.Backpack.CountItem("Apple"));
            Assert.Equal(1, p.Backpack.CountItem("Orange"));
            Assert.InRange(p.CurrentXP - xp, (uint)(32 * d), (uint)(48 * d));
            Assert.False(WindowCrafting.Instance.ProgressBar.activeSelf);

            // One more orange brings the count to 2, enough for a second salad.
            p.receiveItem(new CountedItem(Item("Orange"), 1), ECauseReason.Collected);
            Host.Player.Execute("click BtnCraft");
            Host.Player.RunFrames(5);
            // A move of one unit during crafting cancels it: no salad is made, no fruit is taken
            // and the bar goes away.
            p.transform.position += new Vector3(1f, 0f, 0f);
            Host.Player.RunFrames((int)(3.1f / PlayerLoopRunner.FrameTime));
            Assert.Equal(1, p.Backpack.CountItem("FruitSalad"));
            Assert.Equal(2, p.Backpack.CountItem("Apple"));
            Assert.False(WindowCrafting.Instance.ProgressBar.activeSelf);
        }

        [Fact]
        public void LevelUpsTeachOpenRecipesAndScrollsTeachTheirProfessionUntilNoneIsLeft()
        {
            global::Player p = Game();
            // A new character already knows the tier-0 ingot recipe but not tier 1.
            Assert.True(p.RecipeCollection.Contains("Metal0Ingot"));
            Assert.False(p.RecipeCollection.Contains("Metal1Ingot"));
            while (p.Level < 10) p.ReceiveEvent(new ReceiveXPEvent(p.RemainingXP, ECauseReason.Bonus));
            // Levelling to 10 teaches recipes that open by level; the food recipe is not among
            // them.
            Assert.True(p.RecipeCollection.Contains("Metal1Ingot"));
            Assert.False(p.RecipeCollection.Contains("FruitSalad"));

            p.receiveItem(new CountedItem(Item("RecipeChef"), 5), ECauseReason.Buy);
            Host.Player.RunFrames(1);
            // Each scroll use teaches one more food recipe until three are known; later uses teach
            // nothing and do not consume the scroll, so 2 of 5 remain.
            for (int i = 1; i <= 5; i++)
            {
                ClickSlot(BackpackSlot(p.Backpack.getItemSlot("RecipeChef")), PointerEventData.InputButton.Right);
                // The wait between uses lets the item cooldown pass so every click is a real
                // attempt.
                Host.Player.RunFrames((int)(1.1f / PlayerLoopRunner.FrameTime));
                Assert.Equal(Math.Min(i, 3), ItemDatabase.Foods.Count(f => p.RecipeCollection.Contains(f)));
            }
            Assert.False(p.RecipeCollection.Contains(ItemDatabase.Foods[3]));
            Assert.Equal(2, p.Backpack.CountItem("RecipeChef"));
        }

        // An NPC beside the player, made as a biome's POI spawner makes one.
        static NPC Npc(global::Player p, string type, string lines, ushort level = 1)
        {
            // The NPC stands one unit east of the player, is stationary and uses its type as its
            // name.
            NPC npc = MobDatabase.Instance.SpawnNPC(type, p.Position + new Vector3(1f, 0f, 0f), level, EMobStage.Normal, 1f, ENPCBehaviour.Stationary, type, p.RegionID);
            // Lines are given as keys separated by '|', e.g. "Hello|Joke" gives Joker.Hello then
            // Joker.Joke.
            npc.setTextLines(lines);
            npc.setName(type);
            // GenerateData builds the type's data, such as a merchant's stock checked in the stock
            // fact.
            npc.GenerateData();
            Host.Player.RunFrames(1);
            return npc;
        }

        // The interact key, then the frames its cooldown takes.
        static void Talk() => PoiTests.Use();

        // DevPlayer at the centre of the nearest POI of that name (the n-th one), beside the NPC that stands there.
        static NPC Meet(out global::Player p, string poi, int n = 0)
        {
            // The character is named DevPlayer, the name the chat commands below address.
            p = Harness.HostGame("DevPlayer");
            PoiTests.Visit(p, poi, n);
            Vector3 at = p.Position;
            // The NPC nearest to where the visit left the player is taken as the one at the POI.
            return UnityEngine.Object.FindObjectsOfType<NPC>().OrderBy(x => Vector3.Distance(x.Position, at)).First();
        }

        /// <summary>
        /// The first text entry of the player's talking window is the language key of the line
        /// shown.
        /// </summary>
        static string TalkingKey(global::Player p) => TalkingWindowManager.Instance.ListWindows[p].WindowText[0];

        /// <summary>
        /// The answer button's onClick is invoked directly instead of by a pointer click.
        /// </summary>
        static void Answer(int i) => WindowTalking.Instance.AnswerParent.GetChild(i).GetComponent<UITalkingAnswer>().Button.onClick.Invoke();

        [Fact]
        public void TalkingShowsEachLineInTurnKeepsTheLastAndClosesWhenThePlayerWalksOff()
        {
            global::Player p = Game();
            NPC joker = Npc(p, "Joker", "Hello|Joke");
            // This local Talk hides the static one: it calls Interact on the joker directly and
            // runs six frames.
            void Talk() { joker.Interact(p); Host.Player.RunFrames(6); }
            Talk();
            Assert.True(WindowTalking.Instance.IsShowing);
            Assert.Equal(UIManager.GetLngNPCNameOneLine("Joker"), WindowTalking.Instance.TxtHeader.text);
            // Clicking the talking button moves on to the line's text.
            Host.Player.Execute("click BtnTalking");
            Host.Player.RunFrames(1);
            Assert.Equal(UIManager.GetLngNPC("Joker.Hello"), WindowTalking.Instance.TxtText.text);
            // Talking again shows the next line in the list.
            Talk();
            Host.Player.RunFrames(Host.Player.Execute("click BtnTalking"));
            Assert.Equal(UIManager.GetLngNPC("Joker.Joke"), WindowTalking.Instance.TxtText.text);
            // Past the end, the last line is shown again rather than wrapping to the first.
            Talk();
            Host.Player.RunFrames(Host.Player.Execute("click BtnTalking"));
            Assert.Equal(UIManager.GetLngNPC("Joker.Joke"), WindowTalking.Instance.TxtText.text);
            // Walking three units away closes the window within about a second.
            p.transform.position += new Vector3(3f, 0f, 0f);
            Host.Player.RunFrames((int)(1.1f / PlayerLoopRunner.FrameTime));
            Assert.False(WindowTalking.Instance.IsShowing);
        }

        /// <summary>
        /// A shop entry is matched by its displayed name, which must be unique in the list.
        /// </summary>
        static UIShopEntry ShopEntry(string id) => WindowShop.Instance.ItemListParent.GetComponentsInChildren<UIShopEntry>()
            .Single(e => e.Name.text == Item(id).getName());

        [Fact]
        public void BuyingTakesTheFactoredPriceAndRefusesWhatTheGoldCannotPay()
        {
            // A village's people stand around its centre; the merchant beside it opens its shop to the interact key.
            NPC merchant = Meet(out global::Player p, "POI_Village2");
            // NPC object names carry a suffix after '-', so only the part before it is compared.
            Assert.Equal(new[] { "BarMerchant", "Guard", "Joker", "MasterAlchemist", "MasterTailor", "Merchant" },
                UnityEngine.Object.FindObjectsOfType<NPC>().Where(n => Vector3.Distance(n.Position, p.Position) < 15f).Select(n => n.name.Split('-')[0]).OrderBy(n => n));
            Talk();
            Assert.True(WindowShop.Instance.IsShowing);
            // Gold is set to exactly 120 by adding the difference, which may be negative.
            p.changeGold(120 - (int)p.Gold);
            int potions = p.Backpack.CountItem("HealPotion0");
            ClickSlot(ShopEntry("HealPotion0").ShopSlot, PointerEventData.InputButton.Right);
            Assert.True(WindowNumberRequest.Instance.IsShowing);
            // Three potions are bought, so 3 × BuyPrice leaves the gold.
            Host.Player.Execute("type Input 3");
            Host.Player.Execute("click BtnNumberOK");
            Host.Player.Execute("click BtnYes");
            Assert.Equal(potions + 3, p.Backpack.CountItem("HealPotion0"));
            Assert.Equal(120u - 3 * Item("HealPotion0").BuyPrice, p.Gold);
            uint gold = p.Gold;
            // A repair kit costs more than the remaining gold, so no amount is asked and nothing
            // changes.
            ClickSlot(ShopEntry("RepairKit0").ShopSlot, PointerEventData.InputButton.Right);
            Assert.False(WindowNumberRequest.Instance.IsShowing);
            Assert.Equal(gold, p.Gold);
            Assert.False(p.Backpack.ContainsItem("RepairKit0"));
        }

        [Fact]
        public void SellingWhileTheShopIsOpenPaysTheSellPriceForTheChosenAmount()
        {
            NPC merchant = Meet(out global::Player p, "POI_Village2");
            Talk();
            Assert.True(WindowShop.Instance.IsShowing);
            p.receiveItem(new CountedItem(Item("Wood0Log"), 10), ECauseReason.Collected);
            p.receiveItem(new CountedItem(Item("JunkBone"), 2), ECauseReason.Collected);
            Host.Player.RunFrames(1);
            uint gold = p.Gold;
            // A right-click on a backpack item while the shop is open sells it.
            ClickSlot(BackpackSlot(p.Backpack.getItemSlot("Wood0Log")), PointerEventData.InputButton.Right);
            Host.Player.Execute("type Input 4");
            Host.Player.Execute("click BtnNumberOK");
            Host.Player.Execute("click BtnYes");
            Assert.Equal(6, p.Backpack.CountItem("Wood0Log"));
            Assert.Equal(gold + 4 * Item("Wood0Log").SellPrice, p.Gold);
            // The amount request starts at the whole stack, so confirming without typing sells
            // both bones.
            ClickSlot(BackpackSlot(p.Backpack.getItemSlot("JunkBone")), PointerEventData.InputButton.Right);
            Host.Player.Execute("click BtnNumberOK");
            Assert.False(p.Backpack.ContainsItem("JunkBone"));
            Assert.Equal(gold + 4 * Item("Wood0Log").SellPrice + 2 * Item("JunkBone").SellPrice, p.Gold);
        }

        [Fact]
        public void MerchantStockFollowsItsLevelAndIsKeptUntilItIsStale()
        {
            global::Player p = Game();
            // The merchant data is read through the private field myNPCType by reflection.
            NPCMerchantType Stock(NPC n) => (NPCMerchantType)typeof(NPC).GetField("myNPCType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(n);
            string[] Ids(NPC n) => Stock(n).itemList.Select(i => i.ID).ToArray();
            // A level-1 merchant offers only the base potion and kit; level 20 adds higher tiers.
            Assert.Equal(new[] { "HealPotion0", "RepairKit0" }, Ids(Npc(p, "Merchant", "", 1)));
            NPC rich = Npc(p, "Merchant", "", 20);
            Assert.Equal(new[] { "HealPotion0", "HealPotion1", "HealPotion2", "RepairKit0", "RepairKit1", "RepairKit2", "RepairKit3" }, Ids(rich));
            NPC chef = Npc(p, "Chef", "");
            Assert.NotEmpty(Ids(chef));

            var ms = new System.IO.MemoryStream();
            // The level-20 stock is serialized and read into a level-1 merchant, which then
            // carries the same stock.
            rich.SerializeNPC(ms);
            NPC copy = Npc(p, "Merchant", "", 1);
            ms.Position = 0;
            copy.DeserializeNPC(ms);
            Assert.Equal(Ids(rich), Ids(copy));
            // After the world clock moves on by 901 seconds the saved stock counts as stale, and
            // the copy's own level-1 stock is rebuilt instead.
            TalDoriaWorldGen.addWorldSeconds(901f);
            ms.Position = 0;
            copy.DeserializeNPC(ms);
            Assert.Equal(new[] { "HealPotion0", "RepairKit0" }, Ids(copy));
        }

        [Fact]
        public void MasterTeachesItsNextUpgradeRecipeOnlyFromItsLevel()
        {
            // The lumberjack's camp: its master carpenter.
            NPC carpenter = Meet(out global::Player p, "POI_Lumberjack");
            // The key finishes and closes the line shown, then talks again.
            void Again() { while (WindowTalking.Instance.IsShowing) Talk(); Talk(); }
            // No window is open before the interact key is pressed.
            Assert.False(WindowTalking.Instance.IsShowing);
            Talk();
            Assert.Equal(UIManager.GetLngNPCNameOneLine("MasterCarpenter"), WindowTalking.Instance.TxtHeader.text);
            // At level 1 the first answer is refused with the higher-level line.
            Answer(0);
            Assert.Equal("MasterCarpenter.NeedHigherLevel", TalkingKey(p));
            // The chat command raises DevPlayer to level 5, and any open dialogs are then closed
            // before talking again.
            ChatTests.Say("/pl level DevPlayer 5");
            TutorialTests.CloseDialogs();
            Again();
            Answer(0);
            // At level 5 the master teaches WoodRefining.
            Assert.Equal("MasterCarpenter.NewRecipe", TalkingKey(p));
            Assert.True(p.RecipeCollection.Contains("WoodRefining"));
            Again();
            Answer(0);
            // Asking again once the recipe is known gives the "known" line; the player is still
            // close to the master's crafting table.
            Assert.Equal("MasterCarpenter.RecipeKnown", TalkingKey(p));
            Assert.True(p.isCloseToCraftingTable(ECraftingTable.MasterCarpenter));
            // With WoodRefining taken, the next upgrade recipe needs a higher level, so
            // WoodScience1 is not taught.
            p.addUpgrade((ItemUpgrade)Item("WoodRefining"));
            Again();
            Answer(0);
            Assert.Equal("MasterCarpenter.NeedHigherLevel", TalkingKey(p));
            Assert.False(p.RecipeCollection.Contains("WoodScience1"));
        }

        [Fact]
        public void TailorSellsBackpackSlotsForGoldAndCloth()
        {
            NPC tailor = Meet(out global::Player p, "POI_TravTailor2");
            Talk();
            // Talking to the tailor opens the upgrade window directly.
            Assert.True(WindowUpgrade.Instance.IsShowing);
            var cfg = UpgradeWindowManager.Instance.ListWindows[p];
            int slots = p.Backpack.UseableSlots;
            // Without the price and the cloth, clicking upgrade changes nothing.
            Host.Player.Execute("click BtnUpgrade");
            Assert.Equal(slots, p.Backpack.UseableSlots);
            // Exactly the price and each requirement are given, so a successful upgrade takes them
            // all.
            p.changeGold((int)cfg.Price);
            foreach (CountedItem need in cfg.Requirements) p.receiveItem(new CountedItem(need.Item, need.Count), ECauseReason.Collected);
            uint gold = p.Gold;
            Host.Player.Execute("click BtnUpgrade");
            Assert.Equal(slots + 1, p.Backpack.UseableSlots);
            Assert.Equal(gold - cfg.Price, p.Gold);
            // Every required item is consumed entirely.
            Assert.All(cfg.Requirements, need => Assert.False(p.Backpack.ContainsItem(need.Item.ID)));
        }

        [Fact]
        public void TravelingMerchantRisesAStageForItsPriceAndSharesItWithItsNamesakes()
        {
            NPC merchant = Meet(out global::Player p, "POI_TravMerchBirch2");
            NPCTravelingMerchantType Type(NPC n) => (NPCTravelingMerchantType)typeof(NPC).GetField("myNPCType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(n);
            float factor = Type(merchant).PriceFactor;
            Talk();
            // The second answer opens the merchant's upgrade window.
            Answer(1);
            Host.Player.RunFrames(1);
            Assert.True(WindowUpgrade.Instance.IsShowing);
            var cfg = UpgradeWindowManager.Instance.ListWindows[p];
            Assert.Equal(1000u, cfg.Price);
            p.changeGold(1000);
            foreach (CountedItem need in cfg.Requirements) p.receiveItem(new CountedItem(need.Item, need.Count), ECauseReason.Collected);
            Host.Player.Execute("click BtnUpgrade");
            // Paying raises the merchant to stage 1, and a newly spawned traveling merchant has
            // the same stage.
            Assert.Equal(1, (int)Type(merchant).MyStage);
            Assert.Equal(1, (int)Type(Npc(p, "TravelingMerchant", "")).MyStage);
            // The higher stage lowers the price factor.
            Assert.True(Type(merchant).PriceFactor < factor);
        }

        /// <summary>
        /// True when the player's open shop lists an item whose ID begins with "MojoMage".
        /// </summary>
        static bool Orb(global::Player p) =>
            ShopWindowManager.Instance.ListWindows.TryGetValue(p, out var shop) && shop.ItemList.Any(i => i.ID.StartsWith("MojoMage"));

        [Fact]
        public void MasterAndTravelingMerchantSpeakTheirLinesAndTheWaresHaveNames()
        {
            global::Player p = Harness.HostGame("DevPlayer");
            // Everything printed during the visits is captured so missing language entries can be
            // found afterwards.
            string log = Harness.Logged(() =>
            {
                // The leather camp's master tanner greets with its offers; the first traveling merchant whose shop holds an orb.
                PoiTests.Travel(p, "/biome tppoi 29");
                Talk();
                Assert.Equal("MasterTanner.Hello", TalkingKey(p));
                // Up to three POIs of each merchant kind are visited, stopping once a shop with an
                // orb has been seen.
                for (int n = 0; n < 3; n++)
                    foreach (string merchant in new[] { "Pine1", "Pine2", "Birch1", "Birch2", "Maya1", "Maya2" })
                        if (!Orb(p) && PoiTests.Visit(p, "POI_TravMerch" + merchant, n) != null)
                        {
                            Talk();
                            // The second answer button is clicked and two frames are waited so the
                            // shop can open.
                            Harness.Typed("click TalkingAnswer(Clone)#1", "wait 2");
                        }
            });
            Assert.True(Orb(p));
            Assert.DoesNotContain("Missing language entry", log);
        }

        [Fact]
        public void TeleporterStonesAreFoundThenTakeThePlayerToAnotherForGold()
        {
            // The stones at the centres of two villages: each is found with the interact key, the second then offers the first.
            global::Player p = Harness.HostGame("DevPlayer");
            // The stone nearest to the player's current position is taken.
            Vector3 Stone() => UnityEngine.Object.FindObjectsOfType<WorldTeleporterStone>().OrderBy(s => Vector3.Distance(s.Position, p.Position)).First().Position;
            PoiTests.Visit(p, "POI_Village");
            Vector3 far = Stone();
            Talk();
            // The second village is visited with n = 1, and talking there records a second stone.
            PoiTests.Visit(p, "POI_Village", 1);
            Talk();
            // Both stones are now known, but finding them opens no window.
            Assert.Equal(2, p.TeleporterCollection.Cast<object>().Count());
            Assert.False(WindowTeleporterStone.Instance.IsShowing);
            ChatTests.Say("/pl gold 1000");
            Talk();
            Assert.True(WindowTeleporterStone.Instance.IsShowing);
            UITeleportTargetEntry entry = WindowTeleporterStone.Instance.ItemListParent.GetComponentInChildren<UITeleportTargetEntry>();
            uint price = TeleporterStoneWindowManager.Instance.ListWindows[p].TeleporterDefinitions.Single().Price;
            // The price is 0.1 per unit of horizontal distance to the first stone: 2500 units cost
            // 250 gold, compared to whole numbers.
            Assert.Equal(0.1f * Vector2.Distance(new Vector2(far.x, far.z), new Vector2(p.Position.x, p.Position.z)), price, 0);
            uint gold = p.Gold;
            Vector3 at = p.Position;
            Host.Player.Execute("click TeleportTargetEntry(Clone)");
            Assert.Equal($"Travel to {entry.Name.text} for {price} gold?", WindowDialog.Instance.TxtText.text);
            Host.Player.Execute("click BtnNo");
            Host.Player.RunFrames(3);
            // Refusing the dialog keeps the player's gold and position unchanged.
            Assert.Equal((gold, at), (p.Gold, p.Position));
            Host.Player.Execute("click TeleportTargetEntry(Clone)");
            Host.Player.Execute("click BtnYes");
            Assert.Equal(gold - price, p.Gold);
            // Gold is taken at once and the player is frozen while the travel runs.
            Assert.True(p.IsFreezed);
            Host.Player.RunFrames((int)(2.2f / PlayerLoopRunner.FrameTime));
            // After about 2.2 seconds the player stands within five units of the first stone.
            Assert.InRange(Vector2.Distance(new Vector2(p.Position.x, p.Position.z), new Vector2(far.x, far.z)), 0f, 5f);
        }
    }
}
