/*
 * Drives the game's menu scenes end to end through the harness. Each test boots, feeds typed lines
 * (clicks, text, waits counted in frames), then checks the active scene, the UI state, the
 * character database and PlayerPrefs. Input returns the log written during its steps, so a test
 * can check it has no "Error" or contains an exact message. CreateCharacter chains the whole
 * creation flow so later tests start with saved characters. Every test calls Harness.Boot first,
 * and any assert after a wait relies on the frame counts given before it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        // Typed lines as host/ feeds them, each followed by the frames it asks for; returns the log.
        static string Input(params string[] lines)
        {
            // Only the log text comes back. The frames run inside the lambda, so by the time this
            // returns the scenes have already advanced by every wait in the lines.
            return Harness.Logged(() => Harness.Typed(lines));
        }

        /// <summary>
        /// The ?. gives null when no active object has that name. A missing element then shows up
        /// as a null component rather than an exception here.
        /// </summary>
        static T Find<T>(string name) where T : Component => Host.Player.FindActive(name)?.GetComponent<T>();
        /// <summary>
        /// Read anew on every access, so it reflects scene switches made by the steps in between.
        /// </summary>
        static Scene Active => SceneManager.GetActiveScene();

        /// <summary>
        /// Goes through the creation screen with its default class and looks. It waits 45 frames
        /// for each scene change and adds one character to the database per call.
        /// </summary>
        static void CreateCharacter(string name) =>
            Input("click BtnCreate", "wait 45", "type InputName " + name, "click ButtonNext", "click ButtonCreate", "wait 45");

        [Fact]
        public void SceneChangeRunsBehindTheBlackScreenAndWaitsForLoading()
        {
            Harness.Boot();
            LoadingScreen screen = LoadingScreen.Instance;
            CanvasRenderer black = screen.BlackScreen.canvasRenderer;
            bool stepRan = false;
            // Holding the flag keeps the loading screen up after the scene swap, so the state
            // between the swap and the reveal can be checked.
            LoadingScreen.WaitForLoading = true;
            // The step records whether CharacterChoice was still loaded when it ran. Asserting
            // true later shows the step ran before the old scene was unloaded.
            screen.ChangeScene("CharacterCreation", true, () => stepRan = SceneManager.GetSceneByName("CharacterChoice").isLoaded);
            // The overlay is opaque at once, before any frame has passed.
            Assert.Equal(1f, black.GetAlpha());
            Input("wait 12");
            Assert.True(screen.Background.activeSelf);
            Assert.Single(screen.Hints, h => h.activeSelf);
            Input("wait 30");
            Assert.True(stepRan);
            // IsValid being false means the old scene is gone entirely, not merely reported as
            // unloaded.
            Assert.False(SceneManager.GetSceneByName("CharacterChoice").IsValid());
            Assert.Equal("CharacterCreation", Active.name);
            Assert.True(screen.Background.activeSelf);

            // Clearing the flag lets the screen finish. Within 30 frames the background and hints
            // are hidden and the overlay is fully transparent.
            LoadingScreen.WaitForLoading = false;
            Input("wait 30");
            Assert.False(screen.Background.activeSelf);
            Assert.DoesNotContain(screen.Hints, h => h.activeSelf);
            Assert.Equal(0f, black.GetAlpha());
            Assert.True(SceneManager.GetSceneByName("MainMenu").isLoaded);
        }

        [Fact]
        public void MainMenuShowsTheCharacterChoiceAndTheLastSessionsError()
        {
            Harness.Boot();
            // The LoadingScreen scene stays loaded beside the active menu scene.
            Assert.Equal("CharacterChoice", Active.name);
            Assert.True(SceneManager.GetSceneByName("LoadingScreen").isLoaded);
            // With no characters yet, only Create is usable.
            Assert.True(Find<Button>("BtnCreate").interactable);
            Assert.False(Find<Button>("BtnPlay").interactable);
            Assert.Null(Host.Player.FindActive("MPExtension"));
            Assert.False(WindowDialog.Instance.GetComponent<UIWindow>().IsOpen);

            // A session that failed to create its lobby comes back to the menu with the error, then offers a local game.
            SceneManager.UnloadSceneAsync("MainMenu");
            GameVars.Session.BackToMainMenu(EErrorType.LobbyCreationFailed);
            // The failure reaches the user as a dialog, not as a logged error.
            Assert.DoesNotContain("Error", Input("wait 60"));
            Assert.Equal("CharacterChoice", Active.name);
            Assert.True(WindowDialog.Instance.GetComponent<UIWindow>().IsOpen);
            Assert.Equal("The lobby could not be created. (Error code 100)", WindowDialog.Instance.TxtText.text);
            // Acknowledging the error reuses the same window for a yes/no question, and the OK
            // button is gone.
            Input("click BtnOK");
            Assert.Equal("No game found. Start a local game?", WindowDialog.Instance.TxtText.text);
            Assert.True(Host.Player.FindActive("BtnYes") != null && Host.Player.FindActive("BtnOK") == null);
            Input("click BtnNo");
            // Declining closes the window and leaves the menu where it is.
            Assert.False(WindowDialog.Instance.GetComponent<UIWindow>().IsOpen);
        }

        [Fact]
        public void CharacterCreationUsesEveryOptionAndSavesTheCharacter()
        {
            Harness.Boot();
            string log = Input("click BtnCreate", "wait 45");
            Assert.Equal("CharacterCreation", Active.name);
            // The name is saved as "Aria", so the field drops the space and the exclamation mark.
            log += Input("type InputName Ar ia!", "click ToggleMage", "click ToggleHardcore");
            Assert.Equal("Mage", Find<TMPro.TextMeshProUGUI>("TextClass").text);
            Input("click ButtonNext", "click ToggleFemale", "click ToggleSkin1Color2", "click ToggleHairColor1", "click ToggleEyeColor2",
                "click ButtonNextHair", "click ButtonBack", "click ButtonNext");
            // The label is one above the stored HairID: it shows 5 here and HairID 4 is saved.
            // Going Back and Next again keeps every choice made on the second page.
            Assert.Equal("Hairstyle 5", Find<TMPro.TextMeshProUGUI>("TextHairStyle").text);
            Assert.NotNull(Host.Player.FindActive("CharacterParent").GetComponentInChildren<global::Player>());
            log += Input("click ButtonCreate", "wait 45");

            Assert.DoesNotContain("Error", log);
            Assert.Equal("CharacterChoice", Active.name);
            // Reloading makes the asserts check what was stored, not only what is in memory.
            CharacterDatabase.Instance.Reload();
            Assert.Equal(1, CharacterDatabase.Instance.CharacterCount);
            DBCharacter c = CharacterDatabase.Instance.getCharacter(0);
            CharacterCustomizationToken look = c.Customization;
            Assert.Equal(("Aria", EPlayerClass.Mage, ESkilltree.Wizard, ESpeciesGender.Female, 4),
                (look.Name, look.MyClass, look.MySkilltree, look.MyGender, look.HairID));
            Assert.Equal((CUtils.HexToColor("7A4E32"), CUtils.HexToColor("D9B55A"), CUtils.HexToColor("5C3A1E")),
                (look.Skin1Color, look.HairColor, look.EyeColor));
            Assert.True(c.Values.HardcoreMode);
            // A hardcore character's ID ends in "hm".
            Assert.EndsWith("hm", c.getID(false));
            // The stored last ID is the new character's index, 0 for the first one.
            Assert.Equal(0, PlayerPrefs.GetInt("CharacterListLastID", -1));
        }

        [Fact]
        public void HairStylesWrapByGenderAndAnInvalidNameIsRefused()
        {
            Harness.Boot();
            Input("click BtnCreate", "wait 45", "type InputName Aria", "click ButtonNext");
            TMPro.TextMeshProUGUI hair = Find<TMPro.TextMeshProUGUI>("TextHairStyle");
            // Four presses from the male start wrap to label 1, and one Previous from there shows
            // 7, so the male set has seven styles.
            Input("click ButtonNextHair", "click ButtonNextHair", "click ButtonNextHair", "click ButtonNextHair");
            Assert.Equal("Hairstyle 1", hair.text);
            Input("click ButtonPreviousHair");
            Assert.Equal("Hairstyle 7", hair.text);
            // After switching to female, three presses reach 10 and one more wraps to 1, so the
            // female set has ten.
            Input("click ToggleFemale", "click ButtonNextHair", "click ButtonNextHair", "click ButtonNextHair");
            Assert.Equal("Hairstyle 10", hair.text);
            Input("click ButtonNextHair");
            Assert.Equal("Hairstyle 1", hair.text);
            // A female style beyond the male ones (0-6) wraps when the gender turns male.
            Input("click ButtonPreviousHair", "click ToggleMale");
            // Previous from 1 selects female style 10, which is past the seven male styles and
            // comes out as label 1.
            Assert.Equal("Hairstyle 1", hair.text);

            Input("click ButtonBack", "type InputName ab");
            // A two-letter name leaves Next off.
            Assert.False(Find<Button>("ButtonNext").interactable);
            // Create checks the name again (the way its button calls it) and refuses it.
            UnityEngine.Object.FindObjectOfType<CharacterCreationScreen>().Page2Create();
            Input("wait 45");
            Assert.Equal("CharacterChoice", Active.name);
            // The refused name returns the screen to the list with nothing saved.
            Assert.Equal(0, CharacterDatabase.Instance.CharacterCount);
        }

        [Fact]
        public void ChoosingACharacterFromTheListAndPlayingHandsItToTheSession()
        {
            Harness.Boot();
            CreateCharacter("First");
            CreateCharacter("Second");
            // After creation the newest entry is selected, and Play turns on.
            Assert.True(Find<UICharacterSelect_Unit>("Character#2").isOn);
            Assert.True(Find<Button>("BtnPlay").interactable);

            string log = Input("click Character#1", "click BtnPlay");
            // The list entry is numbered from 1, but the log and the stored ID use the index from
            // 0.
            Assert.Contains("Clicked on play. Choosed character #0", log);
            Assert.Equal(0, PlayerPrefs.GetInt("CharacterListLastID"));
            Assert.True(LoadingScreen.WaitForLoading);
            Assert.Equal("Ingame", LoadingScreen.Instance.Target);
            // Once Play has started the change to Ingame, both menu buttons are off.
            Assert.False(Find<Button>("BtnPlay").interactable);
            Assert.False(Find<Button>("BtnCreate").interactable);
        }

        [Fact]
        public void TheListFollowsTheDatabaseAndCreationStopsAtTenCharacters()
        {
            Harness.Boot();
            // Characters are added straight to the database, without going through the creation
            // screen.
            for (int i = 0; i < 10; i++)
                CharacterDatabase.Instance.Add(new DBCharacter(new CharacterCustomizationToken("Hero" + i, ESpeciesGender.Male, Color.white,
                    Color.white, Color.white, Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false));
            // Two frames are enough for the list to rebuild from the database.
            Input("wait 2");
            Assert.Equal(10, UnityEngine.Object.FindObjectsOfType<UICharacterSelect_Unit>().Length);
            Assert.True(Find<UICharacterSelect_Unit>("Character#1").isOn);
            // At ten characters Create changes no scene, and Target stays null because no scene
            // change began.
            Input("click BtnCreate", "wait 45");
            Assert.Equal("CharacterChoice", Active.name);
            Assert.Null(LoadingScreen.Instance.Target);
        }

        [Fact]
        public void MenuLinksAreLoggedAndExitQuits()
        {
            Harness.Boot();
            string log = Input("click BtnDiscord", "click BtnTwitter", "click BtnSteam", "click BtnWWW", "click BtnFacebook", "click BtnYouTube");
            // Each link button only logs an OpenURL line. The trimmed log lines come out in click
            // order.
            Assert.Equal(new[] {
                "OpenURL: http://discord.gg/EXAMPLE", "OpenURL: https://twitter.com/ExampleStudio",
                "OpenURL: http://steamcommunity.com/groups/ExampleStudio", "OpenURL: http://www.studio.example/",
                "OpenURL: https://www.facebook.com/examplestudio/", "OpenURL: https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID" },
                log.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
            // The Roadmap button toggles the panel: a second click hides it.
            Input("click BtnRoadmap");
            Assert.NotNull(Host.Player.FindActive("Roadmap"));
            Input("click BtnRoadmap");
            Assert.Null(Host.Player.FindActive("Roadmap"));
            Input("click BtnExit");
            // Exit only sets the runner's quit flag, so the run can go on and check it.
            Assert.True(PlayerLoopRunner.QuitRequested);
        }
    }
}
