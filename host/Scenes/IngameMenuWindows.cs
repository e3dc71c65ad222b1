// The IngameMenu windows for items, the shop, crafting, talking, upgrades and travel, the backpack and character windows with their hotkeys, the action-bar slots.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameMenuWindows()
        {
            // The shop's UIWindow and WindowShop share one object, and WindowsToShow lists that
            // window.
            UIWindow shopWindow = Make<UIWindow>("WindowShop");
            WindowShop shop = shopWindow.gameObject.AddComponent<WindowShop>();
            shop.WindowsToShow = new[] { shopWindow };
            shop.ShopName = MenuText("ShopName", shop.transform);
            // Rect makes a child object and adds a RectTransform, and returns it for parent fields
            // such as ItemListParent.
            shop.ItemListParent = Rect("ItemList", shop.transform);
            shop.VerticalScrollbar = Make<Scrollbar>("Scrollbar", shop.transform);

            // The WindowCrafting is added onto the UIWindow's object, and every part below is a
            // child of it.
            WindowCrafting crafting = Make<UIWindow>("WindowCrafting").gameObject.AddComponent<WindowCrafting>();
            Transform c = crafting.transform;
            crafting.HideUnusedCartegories = true;
            crafting.TxtHeader = MenuText("TxtHeader", c);
            crafting.CategoriesParent = Rect("Categories", c);
            crafting.GOIngredientsSide = Make("IngredientsSide", c);
            crafting.GOLayoutGroup = Make<VerticalLayoutGroup>("Layout", c);
            crafting.GOLayoutGroup.gameObject.AddComponent<RectTransform>();
            crafting.SortCategoryToggleGroup = Make<ToggleGroup>("SortToggles", c);
            crafting.GOSorting = Make("Sorting", c);
            crafting.SortingButtonsParent = Rect("SortingButtons", crafting.GOSorting.transform);
            crafting.RecipesContainer = Rect("Recipes", c);
            crafting.TxtRecipeHeader = MenuText("TxtRecipeHeader", c);
            crafting.UpgradesParent = Rect("Upgrades", c);
            crafting.IngredientsParent = Rect("Ingredients", c);
            crafting.GORequirementsHeader = Make("RequirementsHeader", c);
            crafting.GORequirementsList = Make("RequirementsList", c);
            // GOBtnCraft takes the button component while GOBtnCancel takes its GameObject,
            // matching what each field holds.
            crafting.GOBtnCraft = MenuButton<UIButtonExtended>("BtnCraft", c, crafting.BtnCraft);
            crafting.GOBtnCancel = MenuButton<UIButtonExtended>("BtnCancel", c, crafting.BtnCancel).gameObject;
            crafting.ProgressBar = Make("ProgressBar", c);
            crafting.ProgressImage = Make<Image>("Progress", crafting.ProgressBar.transform);
            // The result slot's Need and Amount parents each hold a child named Text; the same
            // name does not clash because they sit under different parents.
            crafting.ResultSlot = Slot<UISlotInterface>("ResultSlot", c);
            crafting.ResultSlot.NeedParent = Make("Need", crafting.ResultSlot.transform);
            crafting.ResultSlot.NeedText = MenuText("Text", crafting.ResultSlot.NeedParent.transform);
            crafting.ResultSlot.AmountParent = Make("Amount", crafting.ResultSlot.transform);
            crafting.ResultSlot.AmountText = MenuText("Text", crafting.ResultSlot.AmountParent.transform);
            // This button gets a null parent, and its lambda reads IngameMenuScreen.Instance only
            // when clicked, so Instance does not have to exist yet while this window is built.
            MenuButton<Button>("BtnCrafting", null, () => IngameMenuScreen.Instance.ToggleCraftingWindow());
            crafting.GOUpgradeLearnedHint = Make("UpgradeLearnedHint", c);
            crafting.GOInventoryHint = Make("InventoryHint", c);
            crafting.TxtInventoryHint = MenuText("TxtInventoryHint", crafting.GOInventoryHint.transform);

            WindowTalking talking = Make<UIWindow>("WindowTalking").gameObject.AddComponent<WindowTalking>();
            talking.TxtHeader = MenuText("TxtHeader", talking.transform);
            talking.TxtText = MenuText("TxtText", talking.transform);
            // The talking hint's own object is both its container and the window's ClickHint.
            TalkingHint talkingHint = Make<TalkingHint>("ClickHint", talking.transform);
            (talking.ClickHint, talkingHint.Container) = (talkingHint.gameObject, talkingHint.gameObject);
            talkingHint.Text = MenuText("Text", talkingHint.transform);
            talking.AnswerParent = Rect("Answers", talking.transform);
            MenuButton<Button>("BtnTalking", talking.transform, talking.PressButton);

            UIWindow upgradeWindow = Make<UIWindow>("WindowUpgrade");
            upgradeWindow.gameObject.AddComponent<RectTransform>();
            WindowUpgrade upgrade = upgradeWindow.gameObject.AddComponent<WindowUpgrade>();
            Transform u = upgrade.transform;
            upgrade.WindowName = MenuText("WindowName", u);
            upgrade.NPCName = MenuText("NPCName", u);
            upgrade.UpgradeName = MenuText("UpgradeName", u);
            upgrade.UpgradeHint = MenuText("UpgradeHint", u);
            upgrade.IconParent = Rect("Icon", u);
            // The icon parent holds two children, Tailor and TravelingMerchant.
            Make("Tailor", upgrade.IconParent);
            Make("TravelingMerchant", upgrade.IconParent);
            // The entry is a copy of the prefab at the Resources path Prefab/UI/InterfaceEntry,
            // placed under the window; if that prefab is absent, Load returns null and Instantiate
            // throws.
            upgrade.UpgradeEntry = Object.Instantiate(Resources.Load<GameObject>("Prefab/UI/InterfaceEntry"), u).GetComponent<UIInterfaceEntry>();
            upgrade.RequirementsParent = Rect("Requirements", u);
            // CostText holds the UIGetGoldWithNeed component added to the Cost text, not the text
            // component itself.
            upgrade.CostText = Make<TextMeshProUGUI>("Cost", u).gameObject.AddComponent<UIGetGoldWithNeed>();
            upgrade.ButtonUpgrade = MenuButton<UIButtonExtended>("BtnUpgrade", u, upgrade.BtnUpgrade);
            MenuButton<UIButtonExtended>("BtnCancelUpgrade", u, upgrade.BtnCancel);

            WindowTeleporterStone teleporter = Make<UIWindow>("WindowTeleporterStone").gameObject.AddComponent<WindowTeleporterStone>();
            teleporter.ItemListParent = Rect("TargetList", teleporter.transform);
            teleporter.VerticalScrollbar = Make<Scrollbar>("Scrollbar", teleporter.transform);

            WindowNumberRequest number = Make<UIWindow>("WindowNumberRequest").gameObject.AddComponent<WindowNumberRequest>();
            // The number input's parts are children of NumberInput, while OK and Cancel sit
            // directly under the window.
            number.NumberInput = Make<UINumberInput>("NumberInput", number.transform);
            Transform n = number.NumberInput.transform;
            // Edits in the input call NumberInput.OnValueChange.
            number.NumberInput.Input = MenuInput("Input", n, number.NumberInput.OnValueChange);
            number.NumberInput.Price = MenuText("Price", n);
            number.NumberInput.NumberWindow = Rect("NumberWindow", n);
            number.NumberInput.PricePerUnitContainer = Make("PricePerUnit", n);
            MenuButton<Button>("BtnMore", n, number.NumberInput.BtnOnMore);
            MenuButton<Button>("BtnLess", n, number.NumberInput.BtnOnLess);
            MenuButton<Button>("BtnNumberOK", number.transform, number.ClickOK);
            MenuButton<Button>("BtnNumberCancel", number.transform, number.ClickCancel);

            MenuWindowDialog();

            // The backpack: one cell a slot (the slot id is the cell's place), up to the 80 slots the tailor sells.
            UIWindow backpackWindow = Make<UIWindow>("WindowBackpack");
            // AsCanvas gives the window a RectTransform and a Canvas before its ID is set.
            AsCanvas(backpackWindow.gameObject);
            backpackWindow.ID = UIWindowID.Backpack;
            Transform backpack = backpackWindow.transform;
            // One cell per slot up to CGlobals.PLAYER_MAX_BACKPACK_SLOTS; cell i is named Cell{i},
            // e.g. Cell0 to Cell79 for 80 slots, and each cell holds one Slot.
            for (int i = 0; i < CGlobals.PLAYER_MAX_BACKPACK_SLOTS; i++)
            {
                UISlotInventory slot = Slot<UISlotInventory>("Slot", Make("Cell" + i, backpack).transform);
                slot.AmountContainer = Make("Amount", slot.transform);
                slot.TextAmount = MenuText("Text", slot.AmountContainer.transform);
                slot.LockSymbol = Make("Lock", slot.transform);
                // Each cell's slot binds to the Backpack inventory, with its amount text and lock
                // symbol as children of the slot.
                slot.gameObject.AddComponent<UIConnectInventorySlot>().InventoryType = EInventoryType.Backpack;
            }

            // The character window: a slot and a show/hide toggle a worn piece.
            UIWindow characterWindow = Make<UIWindow>("WindowCharacter");
            AsCanvas(characterWindow.gameObject);
            characterWindow.ID = UIWindowID.Character;
            Transform character = characterWindow.transform;
            // Twelve slots, each named Slot plus the enum name, e.g. SlotRing2, and all bound to
            // the Equipment inventory.
            foreach (EEquipmentSlot s in new[] { EEquipmentSlot.Head, EEquipmentSlot.Chest, EEquipmentSlot.Hand, EEquipmentSlot.Belt, EEquipmentSlot.Feet,
                EEquipmentSlot.MainHand, EEquipmentSlot.OffHand, EEquipmentSlot.Amulet, EEquipmentSlot.Ring, EEquipmentSlot.Ring2, EEquipmentSlot.Back, EEquipmentSlot.Pet })
            {
                UISlotEquipment slot = Slot<UISlotEquipment>("Slot" + s, character);
                slot.Slot = s;
                slot.gameObject.AddComponent<UIConnectInventorySlot>().InventoryType = EInventoryType.Equipment;
                // The test compares underlying enum values: a slot whose value is above Feet stops
                // here, and any other gets a Style{slot} changer with its own Toggle.
                if (s > EEquipmentSlot.Feet) continue;
                UIConnectEquipmentChanger changer = Make<UIConnectEquipmentChanger>("Style" + s, character);
                changer.Slot = s;
                changer.Toggle = changer.gameObject.AddComponent<Toggle>();
                // changer is declared inside the loop body, so each lambda calls the changer of
                // its own slot.
                changer.Toggle.onValueChanged.AddListener(_ => changer.OnToggleChanged());
            }

            // The windows' hotkeys (C, B): a UIConnectWithHotkey on each window with its key as data, toggling it.
            foreach (var (window, key) in new[] { (characterWindow, KeyCode.C), (backpackWindow, KeyCode.B) })
            {
                // Worked case: the C pair makes a Hotkey child under WindowCharacter whose key C
                // toggles that window.
                GameObject holder = Make("Hotkey", window.transform);
                // The holder stays inactive while its component is added and filled; Unity delays
                // Awake and OnEnable of a component on an inactive object until activation, so
                // they see UseData, KeyCode and the listener already set.
                holder.SetActive(false);
                UIConnectWithHotkey hotkey = holder.AddComponent<UIConnectWithHotkey>();
                (hotkey.UseData, hotkey.KeyCode, hotkey.CallWhenCursorIsVisible) = (true, key, true);
                hotkey.OnHotkeyEvent.AddListener(window.Toggle);
                holder.SetActive(true);
            }

            // The action bar: 12 slots on the number row, the last two with Ctrl.
            Transform bar = AsCanvas(Make("ActionBar")).transform;
            // Indices 0 to 9 take Alpha1 through Alpha0, and indices 10 and 11 reuse Alpha1 and
            // Alpha2 with Ctrl added below, e.g. ActionSlot11 is Ctrl+2.
            KeyCode[] keys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6,
                KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2 };
            for (int i = 0; i < keys.Length; i++)
            {
                UISlotActionBar slot = Slot<UISlotActionBar>("ActionSlot" + i, bar);
                slot.AmountContainer = Make("Amount", slot.transform);
                slot.TextAmount = MenuText("Text", slot.AmountContainer.transform);
                slot.IconNA = Make("NA", slot.transform);
                slot.HotkeyField = MenuText("Hotkey", slot.transform);
                slot.HotkeyCode = keys[i];
                // Only i = 10 and 11 set a modifier; the other slots keep the field's default.
                if (i >= 10) slot.HotkeyModifier = InputAdapter.EHotkeyModifier.Ctrl;
                slot.gameObject.AddComponent<UIConnectWithActionData>();
            }
        }

        /// <summary>
        /// Returns the new RectTransform rather than the GameObject, so callers can assign it
        /// straight to parent fields.
        /// </summary>
        static RectTransform Rect(string name, Transform parent) => Make(name, parent).AddComponent<RectTransform>();

        /// <summary>The canvas a slot's dragged icon is drawn on.</summary>
        static Canvas AsCanvas(GameObject go)
        {
            // The RectTransform goes on before the Canvas, and the Canvas is returned so callers
            // such as the action bar can take its transform.
            go.AddComponent<RectTransform>();
            return go.AddComponent<Canvas>();
        }

        static T Slot<T>(string name, Transform parent) where T : UISlotBase
        {
            T slot = Make<T>(name, parent);
            // ImageParent is the RectTransform on the slot's own object, so the slot itself is the
            // parent for its image.
            slot.ImageParent = slot.gameObject.AddComponent<RectTransform>();
            return slot;
        }
    }
}
