/*
 * Tests the settings window, the HUD and the in-game overlays of a hosted game that
 * Harness.HostGame boots fresh for each test. Input goes through Host.Player.Execute text commands
 * (click, type, key, hold, drag and focus). The tests then check component state, engine settings
 * and PlayerPrefs. The persistence tests reboot the player loop without Harness.Boot, which keeps
 * the same data folder and PlayerPrefs, and load the IngameMenu scene additively so that the
 * settings widgets exist again. Some tests reuse DungeonTests.Enter, TutorialTests.CloseDialogs
 * and the PoiTests and ChatTests helpers.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The settings window, the HUD and the overlays of a hosted game.
    public class InterfaceTests
    {
        /// <summary>
        /// Looks up an active object by name and takes its component of type T. The object has to
        /// be active for the lookup to find it.
        /// </summary>
        static T Find<T>(string name) where T : Component => Host.Player.FindActive(name).GetComponent<T>();

        [Fact]
        public void LanguageSelectSwitchesAndKeepsTheLanguage()
        {
            Harness.HostGame();
            UISelectField select = Find<UISelectField>("LanguageSelect");
            // A fresh data folder starts in English.
            Assert.Equal("EN", select.value);
            Host.Player.Execute("type LanguageSelect DE");
            Assert.Equal(SGLocalizationManager.ELanguages.DE, SGLocalizationManager.Instance.CurrentLanguage);
            // The language is kept in PlayerPrefs as the enum's integer value.
            Assert.Equal((int)SGLocalizationManager.ELanguages.DE, PlayerPrefs.GetInt("Language"));
        }

        [Fact]
        public void QualityAndVSyncAreAppliedAndKept()
        {
            Harness.HostGame();
            Host.Player.Execute("type QualitySelect Lowest");
            // "Lowest" maps to quality level 0, a chunk spawn distance of 4 and a distance factor
            // of 0.4 times the fog distance, compared to three decimals.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(4, QualityManager.Instance.getChunkSpawnDistance());
            Assert.Equal(0.4f * QualityManager.FOG_DISTANCE, QualityManager.Instance.getDistanceFactor(QualityManager.FOG_DISTANCE), 3);
            bool vsync = QualityManager.Instance.isVSync;
            Host.Player.Execute("click VSyncToggle");
            Assert.Equal(!vsync, QualityManager.Instance.isVSync);
            // The pref stores the new state: with v-sync on before the click, it reads 0
            // afterwards.
            Assert.Equal(vsync ? 0 : 1, PlayerPrefs.GetInt("VSync"));

            // The next run in the same data folder starts on the chosen quality.
            BoltNetwork.Reset(); PlayerLoopRunner.Reset(); Host.Player.Boot(); Host.Player.RunFrames(2);
            // The settings widgets live in the IngameMenu scene, which is loaded on top so that
            // QualitySelect can be found.
            UnityEngine.SceneManagement.SceneManager.LoadScene("IngameMenu", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            Host.Player.RunFrames(2);
            Assert.Equal("Lowest", Find<UISelectField>("QualitySelect").value);
            Assert.Equal(4, QualityManager.Instance.getChunkSpawnDistance());
        }

        [Fact]
        public void QualitySetsTheCameraFarPlaneAndTheShaftsFollowNightAndDungeons()
        {
            // The test starts inside a dungeon, where neither light shaft is on.
            DungeonTests.Enter(out _);
            Camera camera = Camera.main;
            CameraSetup setup = camera.GetComponent<CameraSetup>();
            // Waits about 5.1 seconds of frames before checking the sun and moon shaft flags
            // together.
            void Shafts(bool sun, bool moon) { Host.Player.RunFrames((int)(5.1f / PlayerLoopRunner.FrameTime)); Assert.Equal((sun, moon), (setup.SunShafts.enabled, setup.MoonShafts.enabled)); }
            Host.Player.Execute("type QualitySelect Lowest");
            Assert.Equal(0.4f * QualityManager.FOG_DISTANCE, camera.farClipPlane, 3);
            // Every layer's cull distance equals the far plane that the quality level sets.
            Assert.All(camera.layerCullDistances, d => Assert.Equal(camera.farClipPlane, d));
            Assert.Equal(DayNightCycle.Instance.GetMoonshaftGO(), setup.MoonShafts.sunTransform);
            Shafts(false, false);
            // Dialogs are closed first so that the interact key reaches the exit portal.
            TutorialTests.CloseDialogs();
            PoiTests.Use(); // out through the exit portal
            ChatTests.Say("/time set 23:00");
            // Outside, 23:00 turns on only the moon shafts and 12:00 turns on only the sun shafts.
            Shafts(false, true);
            ChatTests.Say("/time set 12:00");
            Shafts(true, false);
        }

        [Fact]
        public void VolumesAreSavedAppliedAtTheNextStartAndMutingIsKept()
        {
            Harness.HostGame();
            Assert.Equal("100", Find<TextMeshProUGUI>("MusicVolumeValue").text);
            Host.Player.Execute("type MusicVolumeSlider -25");
            Assert.Equal(-25f, PlayerPrefs.GetFloat(CGlobals.PREF_MUSIC));
            // The pref keeps the slider value -25 as it is, while the label shows 50.
            Assert.Equal("50", Find<TextMeshProUGUI>("MusicVolumeValue").text);
            Host.Player.Execute("type SoundVolumeSlider -50");
            Assert.True(VolumeInitializer.MainAudioMixer.GetFloat(CGlobals.PREF_SOUND, out float sound));
            // A sound slider value of -50 leaves the mixer at -80, so the mixer level is not
            // simply the slider value.
            Assert.Equal(-80f, sound);
            bool muting = SGAudioManager.Instance.IsMutingWhenInactive;
            Host.Player.Execute("click AudioMutingToggle");
            Assert.Equal(!muting, SGAudioManager.Instance.IsMutingWhenInactive);

            // The next start in the same data folder: the settings window's VolumeInitializer applies the saved volumes.
            PlayerPrefs.Save();
            BoltNetwork.Reset(); PlayerLoopRunner.Reset(); Host.Player.Boot(); Host.Player.RunFrames(2);
            UnityEngine.SceneManagement.SceneManager.LoadScene("IngameMenu", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            Host.Player.RunFrames(2);
            Assert.True(VolumeInitializer.MainAudioMixer.GetFloat(CGlobals.PREF_MUSIC, out float saved));
            // At the next start the mixer gets the saved -25 and the slider is set back to it.
            Assert.Equal(-25f, saved);
            Assert.Equal(-25f, Find<Slider>("MusicVolumeSlider").value);
        }

        [Fact]
        public void AudioPausesWhileUnfocusedOnlyWithMutingOn()
        {
            Harness.HostGame();
            // Muting while the window is unfocused is on by default.
            Assert.True(SGAudioManager.Instance.IsMutingWhenInactive);
            Host.Player.Execute("focus off");
            Assert.True(AudioListener.pause);
            Host.Player.Execute("focus on");
            Assert.False(AudioListener.pause);
            // With muting turned off, losing focus no longer pauses the audio.
            Host.Player.Execute("click AudioMutingToggle");
            Host.Player.Execute("focus off");
            Assert.False(AudioListener.pause);
            Host.Player.Execute("focus on");
            Assert.False(AudioListener.pause);
        }

        [Fact]
        public void EngineLimitsAndVitalBarNamesAreAppliedAndKept()
        {
            Harness.HostGame();
            Host.Player.Execute("type EngineTargetFPSSlider 60.6");
            // 60.6 becomes a target of 60 in the engine and in the pref, while the label rounds it
            // to "61".
            Assert.Equal(60, ChunkManagerMP.TargetFPS);
            Assert.Equal(60, PlayerPrefs.GetInt("TargetFPS"));
            Assert.Equal("61", Find<TextMeshProUGUI>("EngineTargetFPSValue").text);
            Host.Player.Execute("type EngineChunkSavesSlider 7");
            // The chunk-save limit goes straight to the engine's static setting.
            Assert.Equal(7, Uniblocks.Engine.MaxChunkSaves);
            Assert.True(VitalBar.isVitalBarNameShowing());
            Host.Player.Execute("click VitalBarNamesToggle");
            Assert.False(VitalBar.isVitalBarNameShowing());
            // Hiding the bar names stores 0 in the pref.
            Assert.Equal(0, PlayerPrefs.GetInt("ShowVitalBarNames"));
        }

        [Fact]
        public void CameraSettingsGoToTheControllerAndAreKept()
        {
            Harness.HostGame();
            // The default X sensitivity is 1.5.
            Assert.Equal("1.5", Find<TextMeshProUGUI>("CameraSensitivityXValue").text);
            Host.Player.Execute("type CameraSensitivityXSlider 2.26");
            Assert.Equal(2.26f, CameraController.Instance.SensitivityX);
            Assert.Equal(2.26f, PlayerPrefs.GetFloat("CameraSensitivityX"));
            // The controller and the pref keep 2.26 exactly, while the label rounds it to one
            // decimal, "2.3".
            Assert.Equal("2.3", Find<TextMeshProUGUI>("CameraSensitivityXValue").text);
            Host.Player.Execute("click CameraInvertYToggle");
            Assert.True(CameraController.Instance.InvertY);
            // Inverting Y leaves the X axis as it was.
            Assert.False(CameraController.Instance.InvertX);
            Assert.Equal(1, PlayerPrefs.GetInt("CameraInvertY"));
        }

        [Fact]
        public void DebugOverlaysShowFrameRateConnectionTotalsAndThePlayer()
        {
            global::Player player = Harness.HostGame();
            Host.Player.RunFrames(60);
            // After 60 frames the FPS label, parsed with the invariant culture, reads between 25
            // and 31.
            Assert.InRange(float.Parse(Find<TextMeshProUGUI>("FPS").text, System.Globalization.CultureInfo.InvariantCulture), 25f, 31f);
            // A single-player host has no connections and no incoming bandwidth.
            Assert.StartsWith("CONNS: 0 - BW/IN: 0.0 kb/s", Find<TextMeshProUGUI>("ConnectionInfo").text);
            string info = Find<TextMeshProUGUI>("IngameDebugInfo").text;
            Assert.StartsWith("Seed: " + TalDoriaWorldGen.WorldSeed + " - Position: (", info);
            // The debug line ends with the player's level and XP: level 1 with 0 XP shows "0/"
            // plus the XP needed, and 0%.
            Assert.EndsWith("- Player [LVL: 1; XP: 0/" + player.XPForLevelUp + " (0%) ]", info);
        }

        [Fact]
        public void InterfacePanelIsDraggedKeptOnScreenSavedAndReset()
        {
            Harness.HostGame();
            Assert.Null(Host.Player.FindActive("DragMarker"));
            // The drag markers exist only while BtnShowMarkers is on.
            Host.Player.Execute("click BtnShowMarkers");
            RectTransform panel = Find<RectTransform>("MinimapPanel");
            Host.Player.Execute("drag DragHandle -500 30");
            // The drag moves the panel 30 up, while the 500-point move to the left ends at x 50,
            // so the panel stays on screen.
            Assert.Equal(new Vector2(50, 230), panel.anchoredPosition);
            // Each axis of a panel's position is saved under "UIPos" plus the panel key plus the
            // axis letter.
            Assert.Equal(50f, PlayerPrefs.GetFloat("UIPosMinimapx"));
            Host.Player.Execute("click BtnHideMarkers");
            Assert.Null(Host.Player.FindActive("DragMarker"));

            Host.Player.Execute("click BtnResetInterface");
            Host.Player.Execute("click BtnYes");
            Assert.Equal(new Vector2(200, 200), panel.anchoredPosition);
            // The interface reset moves the panel to (200, 200) and deletes the saved key.
            Assert.False(PlayerPrefs.HasKey("UIPosMinimapx"));
        }

        [Fact]
        public void MinimapMarksThePlayerAndMobsAroundAndKeepsItsZoom()
        {
            global::Player player = Harness.HostGame();
            Mob orc = MobDatabase.Instance.SpawnMob("OrcVetK1", player.Position + new Vector3(10, 0, 0), 5, EMobStage.Normal, 1f, 0);
            Host.Player.RunFrames(5);
            Camera camera = Find<Camera>("MinimapCamera");
            // An orthographic size of 30 gives a map 60 units across, drawn on 512 points with its
            // centre at 256.
            Assert.Equal(30f, camera.orthographicSize);
            RectTransform[] Markers(string type) => Find<RectTransform>("Markers").GetComponentsInChildren<RectTransform>().Where(r => r.name.StartsWith("Marker" + type)).ToArray();
            Assert.Equal(new Vector2(256, 256), Markers("Player").Single().anchoredPosition);
            // Where the orc stands from the map's centre over the player, on a 60 u wide map of 512 points.
            Vector3 d = orc.Position - camera.transform.position;
            // Maps the orc's offset from the camera onto the map: an offset of d.x = 10 and d.z =
            // 0 gives (341.3, 256).
            Vector2 orcAt = new Vector2(256 + 512 * d.x / 60f, 256 + 512 * d.z / 60f);
            Assert.Single(Markers("Enemy"), m => Vector2.Distance(m.anchoredPosition, orcAt) < 0.5f);

            Host.Player.Execute("click BtnMinimapMinus");
            Assert.Equal(40f, camera.orthographicSize);
            // Zooming out sets the size to 40 and stores zoom step 2.
            Assert.Equal(2, PlayerPrefs.GetInt("MinimapZoom"));
            orc.transform.position = player.Position + new Vector3(100, 0, 0);
            Host.Player.RunFrames(5);
            // At size 40 the map spans 80 units, so its right edge is at 256 + 512 × 40 / 80 =
            // 512. The orc, moved 100 units away, has no marker past that edge.
            Assert.DoesNotContain(Markers("Enemy"), m => m.anchoredPosition.x > 256 + 512 * 40 / 80f);
        }

        [Fact]
        public void LeftAltShowsTheCursorWhileHeldAndF3HidesTheMainCanvas()
        {
            Harness.HostGame();
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // Execute returns the frames of the hold. Running one frame fewer leaves Left Alt
            // still held while the cursor is checked, and the next two frames release it.
            Host.Player.RunFrames(Host.Player.Execute("hold LeftAlt 3") - 1);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Host.Player.RunFrames(2);
            Assert.False(Cursor.visible);

            Canvas main = Find<Canvas>("UIMain");
            Host.Player.RunFrames(Host.Player.Execute("key F3"));
            // F3 switches the UIMain canvas off, and a second press turns it back on.
            Assert.False(main.enabled);
            Host.Player.RunFrames(Host.Player.Execute("key F3"));
            Assert.True(main.enabled);
        }

        [Fact]
        public void CollectedGoldAndScreenAnnouncementsAreShownAndFadeOut()
        {
            global::Player player = Harness.HostGame();
            player.ReceiveEvent(new ChangeGoldEvent(25, ECauseReason.Collected));
            TextMeshProUGUI line = ReceiveAnnouncement.Instance.GetComponentsInChildren<TextMeshProUGUI>().Single();
            Assert.Equal("Collected 25 gold.", line.text);
            // A zero-gold pickup adds no line.
            player.ReceiveEvent(new ChangeGoldEvent(0, ECauseReason.Collected));
            Assert.Single(ReceiveAnnouncement.Instance.GetComponentsInChildren<TextMeshProUGUI>());
            // About 11.5 seconds of frames are run, after which the gold line has faded out.
            Host.Player.RunFrames((int)(11.5f / PlayerLoopRunner.FrameTime));
            Assert.Empty(ReceiveAnnouncement.Instance.GetComponentsInChildren<TextMeshProUGUI>());

            ScreenAnnouncement screen = ScreenAnnouncement.Instance;
            screen.beginAnnouncementCreationFor(player);
            screen.setAnnouncementText(new LngTextToken("RAMessage.CollectedGold").addValue(7));
            // A screen announcement is built in three calls in this order: begin for a player, set
            // the text, end.
            screen.endAnnouncementCreation();
            Host.Player.RunFrames(2);
            Assert.Equal("Collected 7 gold.", screen.ScreenText.text);
        }

        [Fact]
        public void HudWidgetsFollowTheLocalPlayerAndShowOnlyTheClassResource()
        {
            global::Player player = Harness.HostGame("Aria", EPlayerClass.Knight);
            Assert.Equal("Aria", Find<TextMeshProUGUI>("PlayerName").text);
            player.changeGold(1234);
            // Only the digits are compared, so any formatting around the amount does not matter.
            Assert.Equal("1234", new string(Find<TextMeshProUGUI>("Gold").text.Where(char.IsDigit).ToArray()));
            Assert.NotNull(Host.Player.FindActive("BarAdrenaline"));
            Assert.Null(Host.Player.FindActive("BarMana"));
            // A Knight shows only the adrenaline bar out of the three class resource bars.
            Assert.Null(Host.Player.FindActive("BarFocus"));
            VitalStat life = (VitalStat)player.getStat(EStatType.Life);
            Host.Player.RunFrames(1);
            // The life bar shows the localised "Life" label with the current and maximum values
            // floored.
            Assert.Equal($"{UIManager.GetLngInterface("Life")}: {Mathf.Floor(life.CurrentValue)}/{Mathf.Floor(life.Value)}", Host.Player.FindActive("BarLife").transform.Find("Numbers").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(player.XPProgress, Find<Image>("EXPBar").fillAmount);
            Assert.Null(Host.Player.FindActive("Crosshair"));

            // A buff applied as AddBuffFunction applies one gets a slot with the buff's tooltip and frame colour.
            LivingSkill skill = SkillDatabase.Instance.CreateSkill("Pal1");
            skill.SetParent(player);
            BaseBuff buff = BuffFactory.Instance.createObject("Concentration");
            var data = new SerializableDataHolder(2f);
            data.addDFloat(3f);
            buff.Init(skill, null, 1, data);
            // The buff is made as AddBuffFunction makes one: created by name, started with a
            // parent skill and a data holder of two floats, then applied to the player.
            BuffFactory.applyBuffTo(buff, player);
            UIBuffSlot slot = Find<Transform>("BuffList").GetComponentInChildren<UIBuffSlot>();
            Assert.Equal(buff.getTooltipHeader(), slot.Tooltip.Header);
            // The frame colour depends only on whether the buff is positive.
            Assert.Equal(buff.IsPositive ? slot.PositiveColor : slot.NegativeColor, slot.Frame.color);
        }

        [Fact]
        public void HealthBarsPromptsAndTooltipsShowWhatIsAroundThePlayer()
        {
            global::Player player = Harness.HostGame();
            Mob orc = MobDatabase.Instance.SpawnMob("OrcK1", player.Position + new Vector3(6, 0, 0), 5, EMobStage.Normal, 1f, 0);
            Host.Player.RunFrames(2);
            FloatingBar bar = orc.GetComponent<FloatingBar>();
            // A mob at full health shows neither part of its bar.
            Assert.False(bar.barOn.gameObject.activeSelf || bar.barOff.gameObject.activeSelf);
            orc.HealthStat.CurrentValue = orc.HealthStat.Value / 4;
            Host.Player.RunFrames(1);
            Assert.True(bar.barOn.gameObject.activeSelf && bar.barOff.gameObject.activeSelf);
            // At a quarter of its health both parts show, and the filled part is scaled to 0.25.
            Assert.Equal(0.25f, bar.barOn.localScale.x, 3);

            // An NPC in reach brings up the interact prompt; talking to it blinks the window's click hint.
            Assert.Null(Host.Player.FindActive("Prompt"));
            // The NPC stands 1.5 units from the player, close enough for the interact prompt to
            // appear.
            NPC joker = MobDatabase.Instance.SpawnNPC("Joker", player.Position + new Vector3(1.5f, 0, 0), 1, EMobStage.Normal, 1f, ENPCBehaviour.Stationary, "Joker", player.RegionID);
            joker.setTextLines("Hello");
            Host.Player.RunFrames(2);
            Assert.Equal(CUtils.Format(UIManager.GetLngInterface("InteractHint.Object"), "F"), Host.Player.FindActive("Prompt").GetComponentInChildren<TextMeshProUGUI>().text);
            joker.Interact(player);
            TextMeshProUGUI talk = Find<Transform>("ClickHint").GetComponentInChildren<TextMeshProUGUI>();
            Assert.Equal(CUtils.Format(UIManager.GetLngInterface("TalkingHint"), "F"), talk.text);
            bool shown = talk.enabled;
            Host.Player.RunFrames(40);
            // After 40 frames the hint's visibility differs from before, which shows that it
            // blinks.
            Assert.NotEqual(shown, talk.enabled);

            // Pointing at a backpack slot shows its item's tooltip after the delay.
            ItemBase apple = ItemDatabase.Instance.CreateItem("Apple");
            player.receiveItem(new CountedItem(apple, 1), ECauseReason.Collected);
            // The backpack cell is named "Cell" followed by the slot index that the apple landed
            // in.
            UISlotInventory slot = Host.Player.FindActive("Cell" + player.Backpack.getItemSlot("Apple")).GetComponentInChildren<UISlotInventory>();
            slot.OnPointerEnter(new PointerEventData(EventSystem.current));
            // The pointer enter is called directly, and ten frames cover the tooltip delay.
            // Exactly one tooltip is active afterwards.
            Host.Player.RunFrames(10);
            UITooltipCreaterBase tooltip = UnityEngine.Object.FindObjectsOfType<UITooltipCreaterBase>().Single(t => t.gameObject.activeSelf);
            Assert.Contains(tooltip.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.Contains(apple.getName()));
            slot.OnPointerExit(new PointerEventData(EventSystem.current));
            Host.Player.RunFrames(1);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UITooltipCreaterBase>(), t => t.gameObject.activeSelf);
        }

        [Fact]
        public void KeyCTogglesTheCharacterWindowWhichRendersThePortraitWhenShownAndOnEquipmentChanges()
        {
            global::Player player = Harness.HostGame();
            Material hair = Find<MeshRenderer>("Hair").material;
            hair.color = Color.black;
            // The rendered hair is half the customised colour with its alpha kept: (0.8, 0.4, 0.2,
            // 1) becomes (0.4, 0.2, 0.1, 1). Setting the material to black first shows whether a
            // render has happened.
            Color c = GameVars.Session.MyCharacter.Customization.HairColor, shown = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a);
            UIWindow window = Find<UIWindow>("WindowCharacter");
            // About a second of frames passes first, so that the hotkeys are bound to the local
            // player.
            Host.Player.RunFrames(30); // the window hotkeys bind to the local player within a second
            Host.Player.RunFrames(Host.Player.Execute("key C"));
            Assert.True(window.IsOpen);
            Assert.Equal(shown, hair.color);
            hair.color = Color.black;
            player.Equipment.addEquipment(new ItemEquipment(string.Empty, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest));
            // Equipping an item while the window is open renders the portrait again.
            Assert.Equal(shown, hair.color);
            Host.Player.RunFrames(Host.Player.Execute("key C"));
            Assert.False(window.IsOpen);
            hair.color = Color.black;
            player.Equipment.addEquipment(new ItemEquipment(string.Empty, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Feet));
            // With the window closed, an equipment change leaves the portrait alone.
            Assert.Equal(Color.black, hair.color);
        }
    }
}
