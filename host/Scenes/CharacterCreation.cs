// The CharacterCreation scene: both pages with their fields, toggle groups and buttons, and the preview's parent.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CharacterCreation()
        {
            CharacterCreationScreen screen = Make<CharacterCreationScreen>("CharacterCreationScreen");
            Transform t = screen.transform;
            screen.CharacterParent = Make("CharacterParent", t).transform;
            screen.DragZone = Make<UIDragZone>("DragZone", t);
            screen.DragZone.SpeedX = 1f;

            screen.Page1 = Make("Page1", t);
            Transform p1 = screen.Page1.transform;
            // Typing in the name field calls screen.OnNameChanged, and the NameValidator added
            // next sits on the same object as the input field.
            screen.InputName = MenuInput("InputName", p1, screen.OnNameChanged);
            screen.InputName.gameObject.AddComponent<NameValidator>();
            screen.GroupRace = Make<ToggleGroup>("GroupRace", p1);
            // Human is the only race toggle and it starts on; its SpeciesHolder stores the species
            // on the toggle's own object, next to the shared OnSpeciesChanged handler.
            MenuToggle("ToggleHuman", screen.GroupRace.transform, screen.GroupRace, true, screen.OnSpeciesChanged)
                .gameObject.AddComponent<SpeciesHolder>().PlayerSpecies = EPlayerSpecies.Human;
            screen.GroupClass = Make<ToggleGroup>("GroupClass", p1);
            MenuClass(screen, EPlayerClass.Knight, ESkilltree.Paladin);
            MenuClass(screen, EPlayerClass.Archer, ESkilltree.Hunter);
            MenuClass(screen, EPlayerClass.Mage, ESkilltree.Wizard);
            screen.TextClass = MenuText("TextClass", p1);
            screen.ToggleHardcore = Make<Toggle>("ToggleHardcore", p1);
            // The lambda drops the toggle's new bool, because OnHardcoreChanged is called with no
            // argument.
            screen.ToggleHardcore.onValueChanged.AddListener(_ => screen.OnHardcoreChanged());
            screen.ButtonNext = MenuButton<Button>("ButtonNext", p1, screen.Page1Next);
            MenuButton<Button>("ButtonCancel", p1, screen.Page1Cancel);

            screen.Page2 = Make("Page2", t);
            Transform p2 = screen.Page2.transform;
            screen.GroupGender = Make<ToggleGroup>("GroupGender", p2);
            // Male is listed first and is the only gender toggle that starts on; each toggle is
            // named Toggle plus the enum name, e.g. ToggleFemale, and keeps its gender in a
            // GenderHolder.
            foreach (ESpeciesGender gender in new[] { ESpeciesGender.Male, ESpeciesGender.Female })
                MenuToggle("Toggle" + gender, screen.GroupGender.transform, screen.GroupGender, gender == ESpeciesGender.Male, screen.OnGenderChanged)
                    .gameObject.AddComponent<GenderHolder>().SpeciesGender = gender;
            // Each palette passes three hex colours; MenuColors turns them into toggles with the
            // first one on, so the first colour is the starting choice.
            screen.GroupSkin1Color = MenuColors("Skin1Color", p2, screen.OnSkin1ColorChange, "F2D0B8", "C68E63", "7A4E32");
            screen.GroupHairColor = MenuColors("HairColor", p2, screen.OnHairColorChange, "2B1B12", "D9B55A", "A33A1E");
            screen.GroupEyeColor = MenuColors("EyeColor", p2, screen.OnEyeColorChange, "3A6EA5", "4E8A3C", "5C3A1E");
            screen.TextHairStyle = MenuText("TextHairStyle", p2);
            MenuButton<Button>("ButtonPreviousHair", p2, screen.OnPreviousHairStyle);
            MenuButton<Button>("ButtonNextHair", p2, screen.OnNextHairStyle);
            MenuButton<Button>("ButtonBack", p2, screen.Page2Back);
            screen.ButtonCreate = MenuButton<Button>("ButtonCreate", p2, screen.Page2Create);
        }

        /// <summary>
        /// All three class toggles share screen.OnClassChanged and differ only by the class and
        /// skilltree stored on each one's ClassHolder; Knight is the only one created on, e.g.
        /// MenuClass(screen, Archer, Hunter) yields ToggleArcher, off, holding Archer and Hunter.
        /// </summary>
        static void MenuClass(CharacterCreationScreen screen, EPlayerClass playerClass, ESkilltree skilltree)
        {
            ClassHolder holder = MenuToggle("Toggle" + playerClass, screen.GroupClass.transform, screen.GroupClass,
                playerClass == EPlayerClass.Knight, screen.OnClassChanged).gameObject.AddComponent<ClassHolder>();
            holder.PlayerClass = playerClass;
            holder.Skilltree = skilltree;
        }

        /// <summary>A group of colour toggles named Toggle{part}{index}, the first one on.</summary>
        static ToggleGroup MenuColors(string part, Transform parent, UnityAction handler, params string[] colors)
        {
            // Worked case: part HairColor with three colours gives GroupHairColor holding
            // ToggleHairColor0 (on), ToggleHairColor1 and ToggleHairColor2, all calling the same
            // handler.
            ToggleGroup group = Make<ToggleGroup>("Group" + part, parent);
            for (int i = 0; i < colors.Length; i++)
            {
                Toggle toggle = MenuToggle("Toggle" + part + i, group.transform, group, i == 0, handler);
                ColorHolder holder = toggle.gameObject.AddComponent<ColorHolder>();
                // The parsed colour and the Image added next both stay on the toggle's own object,
                // as the holder's Color and TargetImage.
                holder.Color = CUtils.HexToColor(colors[i]);
                holder.TargetImage = toggle.gameObject.AddComponent<Image>();
            }
            return group;
        }
    }
}
