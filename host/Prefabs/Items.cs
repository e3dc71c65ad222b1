// Item prefabs: the UI rows, slots and icons the item, shop, crafting, talking and travel windows instantiate.
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void Items()
        {
            Add("Prefab/UI/Icon", p => {
                p.AddComponent<RectTransform>();
                UISlotObject icon = p.AddComponent<UISlotObject>();
                icon.BGRarity = Child<Image>(p, "BGRarity");
                icon.TargetImage = Child<Image>(p, "Icon");
            });
            Add("Prefab/UI/ShopEntry", p => {
                UIShopEntry entry = p.AddComponent<UIShopEntry>();
                entry.ShopSlot = Child<UISlotShop>(p, "Slot");
                // The image parent is a RectTransform on the slot's own object, not a separate
                // child.
                entry.ShopSlot.ImageParent = entry.ShopSlot.gameObject.AddComponent<RectTransform>();
                // The Amount container has to be assigned before the next line, which builds its
                // Text child under it.
                entry.ShopSlot.AmountContainer = Child<RectTransform>(entry.ShopSlot.gameObject, "Amount").gameObject;
                entry.ShopSlot.TextAmount = Child<TextMeshProUGUI>(entry.ShopSlot.AmountContainer, "Text");
                entry.Name = Child<TextMeshProUGUI>(p, "Name");
                entry.Cost = Child<TextMeshProUGUI>(p, "Cost");
            });
            Add("Prefab/UI/SortingButton", p => {
                UISortingButton button = p.AddComponent<UISortingButton>();
                // The tab sits on the same object as the sorting button.
                button.Tab = p.AddComponent<UITab>();
                button.IconParent = Child<RectTransform>(p, "Icons");
                button.IconLightParent = Child<RectTransform>(p, "IconsLight");
            });
            Add("Prefab/UI/SortingButtonSeparator", p => p.AddComponent<RectTransform>());
            Add("Prefab/UI/InterfaceEntry", p => {
                UIInterfaceEntry entry = p.AddComponent<UIInterfaceEntry>();
                // The interface and needed-upgrade rows share the slot hierarchy that
                // InterfaceSlot builds.
                entry.UpgradeSlot = InterfaceSlot(p);
                entry.GOMark = Scenes.Make("Mark", p.transform);
                entry.GOCheckmark = Scenes.Make("Checkmark", p.transform);
            });
            Add("Prefab/UI/NeededUpgradeEntry", p => {
                UINeededUpgradeEntry entry = p.AddComponent<UINeededUpgradeEntry>();
                entry.UpgradeSlot = InterfaceSlot(p);
                entry.GONA = Scenes.Make("NA", p.transform);
                entry.Tooltip = p.AddComponent<UITooltipDisplay>();
            });
            Add("Prefab/UI/CraftingCategory", p => {
                UICraftingCategory category = p.AddComponent<UICraftingCategory>();
                category.CategoryName = Child<TextMeshProUGUI>(p, "Name");
                category.ContentParent = Child<RectTransform>(p, "Content");
            });
            Add("Prefab/UI/TalkingAnswer", p => {
                UITalkingAnswer answer = p.AddComponent<UITalkingAnswer>();
                answer.Button = p.AddComponent<UIButtonExtended>();
                answer.Text = Child<TextMeshProUGUI>(p, "Text");
                answer.Icon = Child<TextMeshProUGUI>(p, "Icon");
            });
            Add("Prefab/UI/TeleportTargetEntry", p => {
                UITeleportTargetEntry entry = p.AddComponent<UITeleportTargetEntry>();
                entry.Button = p.AddComponent<UIButtonExtended>();
                // OnClick is added to the button's onClick as a persistent listener, which becomes
                // part of the event's listener list stored with the component rather than a
                // listener added only while the game runs.
                UnityEventTools.AddPersistentListener(entry.Button.onClick, entry.OnClick);
                entry.Name = Child<TextMeshProUGUI>(p, "Name");
                entry.Cost = Child<TextMeshProUGUI>(p, "Cost");
            });
        }

        /// <summary>
        /// Makes an object with the given name under the parent and returns the component added to
        /// it. For example, Child&lt;Image&gt;(p, "Icon") gives p/Icon with an Image on it.
        /// </summary>
        static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = Scenes.Make(name, parent.transform);
            return go.AddComponent<T>();
        }

        // The slot of a recipe, ingredient or requirement row: icon parent, amount and need texts.
        static UISlotInterface InterfaceSlot(GameObject parent)
        {
            // Builds Slot, Slot/Need/Text and Slot/Amount/Text. NeedParent and AmountParent are
            // set before their Text children because each child is created under that parent.
            UISlotInterface slot = Child<UISlotInterface>(parent, "Slot");
            slot.ImageParent = slot.gameObject.AddComponent<RectTransform>();
            slot.NeedParent = Child<RectTransform>(slot.gameObject, "Need").gameObject;
            slot.NeedText = Child<TextMeshProUGUI>(slot.NeedParent, "Text");
            slot.AmountParent = Child<RectTransform>(slot.gameObject, "Amount").gameObject;
            slot.AmountText = Child<TextMeshProUGUI>(slot.AmountParent, "Text");
            return slot;
        }
    }
}
