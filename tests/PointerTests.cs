// Items, the character list and the settings through the pointer's typed lines: clicks (right, middle, double), drags, held modifiers, sliders and selects.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PointerTests
    {
        /// <summary>How a user names the object in a typed line: NAME#I, its place among the active objects of its name (the slots all share "Slot").</summary>
        public static string Typed(GameObject g) =>
            g.name + "#" + (Array.IndexOf(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == g.name).Select(t => t.gameObject).ToArray(), g) + 1);

        /// <summary>
        /// The number is a backpack cell. Clicks and drags need the typed name of its Slot child,
        /// not the cell's own name.
        /// </summary>
        public static string Cell(int id) => Typed(Host.Player.FindActive("Cell" + id).transform.Find("Slot").gameObject);

        [Fact]
        public void StartingPotionsAndWeaponAreMovedSplitSwappedUsedAndDestroyedWithThePointer()
        {
            global::Player p = Harness.HostGame();
            string weapon = p.Equipment.getEquipment(EEquipmentSlot.MainHand).ID;
            Assert.Equal(5, p.Backpack.getItemFromSlot(0).Count);
            // The whole stack of 5 moves from cell 0 to cell 3. With LeftAlt held, dragging it on
            // leaves 2 in cell 3 and puts 3 in cell 4.
            Harness.Typed("drag " + Cell(0) + " " + Cell(3), "down LeftAlt", "drag " + Cell(3) + " " + Cell(4), "up LeftAlt");
            Assert.Null(p.Backpack.getItemFromSlot(0));
            Assert.Equal(new[] { 2, 3 }, new int[] { p.Backpack.getItemFromSlot(3).Count, p.Backpack.getItemFromSlot(4).Count });

            // Right-clicking the equipped weapon puts it in the backpack, and right-clicking it
            // there equips it again.
            Harness.Typed("click SlotMainHand right");
            Assert.Null(p.Equipment.getEquipment(EEquipmentSlot.MainHand));
            int slot = p.Backpack.getItemSlot(weapon);
            Harness.Typed("click " + Cell(slot) + " right");
            Assert.Equal(weapon, p.Equipment.getEquipment(EEquipmentSlot.MainHand).ID);
            // Dragging works both ways between the hand slot and a backpack cell.
            Harness.Typed("drag SlotMainHand " + Cell(7));
            Assert.Equal(weapon, p.Backpack.getItemFromSlot(7).ID);
            Assert.Null(p.Equipment.getEquipment(EEquipmentSlot.MainHand));
            Harness.Typed("drag " + Cell(7) + " SlotMainHand");
            Assert.Equal(weapon, p.Equipment.getEquipment(EEquipmentSlot.MainHand).ID);

            p.HealthStat.CurrentValue = 1f;
            // Right-clicking uses one potion: 2 becomes 1, and health rises within 10 frames.
            Harness.Typed("click " + Cell(3) + " right", "wait 10");
            Assert.Equal(1, p.Backpack.getItemFromSlot(3).Count);
            Assert.True(p.HealthStat.CurrentValue > 1f);
            // Ctrl with a middle click, once confirmed, destroys the stack. No drop appears, and
            // the 3 left are those in cell 4.
            Harness.Typed("down LeftControl", "click " + Cell(3) + " middle", "up LeftControl", "click BtnYes");
            Assert.Null(p.Backpack.getItemFromSlot(3));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<WorldDrop>());
            Assert.Equal(3, p.Backpack.CountItem("HealPotion0"));
        }

        [Fact]
        public void CharacterListShowsNameClassAndLevelAndADoubleClickPlaysTheOneClicked()
        {
            Harness.Boot();
            Harness.AddCharacter("Aria", EPlayerClass.Mage);
            Harness.AddCharacter("Borin", EPlayerClass.Knight);
            string Shown(int i, string text) => Host.Player.FindActive("Character#" + i).transform.Find(text).GetComponent<TextMeshProUGUI>().text;
            Assert.Equal(new[] { "Aria", "Mage", "Level 1", "Borin", "Knight", "Level 1" },
                new[] { 1, 2 }.SelectMany(i => new[] { Shown(i, "Name"), Shown(i, "Class"), Shown(i, "Level") }));
            // The double click plays the entry clicked, not the one selected by default.
            Harness.Typed("click Character#2 double");
            Harness.RunUntilIngame();
            Assert.Equal("Borin", GameVars.Session.MyCharacter.Customization.Name);
        }


        [Fact]
        public void LanguageVolumeSensitivityAndADraggedPanelAreSetByPointerAndKeptForTheNextRun()
        {
            Harness.HostGame();
            Harness.Typed("type LanguageSelect DE", "type MusicVolumeSlider -25", "type CameraSensitivityXSlider 2.26", "click BtnShowMarkers", "drag DragHandle -500 30");
            // The interface text switches to German as soon as it is selected.
            Assert.Equal("Stufe 3", CUtils.Format(UIManager.GetLngInterface("LevelValue"), 3));

            // The next run of the program in the same data folder: the list is in German; the stored character is played.
            BoltNetwork.Reset();
            PlayerLoopRunner.Reset();
            Host.Player.Boot();
            Host.Player.RunFrames(10);
            // The list already shows German before the game starts.
            Assert.Equal("Stufe 1", Host.Player.FindActive("Character").transform.Find("Level").GetComponent<TextMeshProUGUI>().text);
            Harness.Typed("click BtnPlay");
            Harness.RunUntilIngame();
            Assert.Equal(SGLocalizationManager.ELanguages.DE, SGLocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("DE", Host.Player.FindActive("LanguageSelect").GetComponent<UISelectField>().value);
            Assert.Equal(-25f, Host.Player.FindActive("MusicVolumeSlider").GetComponent<Slider>().value);
            Assert.Equal(2.26f, Host.Player.FindActive("CameraSensitivityXSlider").GetComponent<Slider>().value);
            // The panel's stored anchored position reflects the drag made in the previous run.
            Assert.Equal(new Vector2(50, 230), Host.Player.FindActive("MinimapPanel").GetComponent<RectTransform>().anchoredPosition);
        }
    }
}
