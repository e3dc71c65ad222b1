// The IngameMenu scene's HUD part: the settings window and the debug overlays.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameMenuHud()
        {
            // The main canvas F3 hides (MultiplayerGameManager finds it by its tag).
            Canvas main = Make<Canvas>("UIMain");
            // The tag is set on the canvas object itself, not on a child, so a lookup by the
            // UIMain tag lands on the canvas.
            main.gameObject.tag = "UIMain";
            Transform ui = main.transform;
            SettingsWindow(Make("SettingsWindow", ui).transform);
            // Layout runs first and returns the MinimapPanel it made under Interface; Minimap then
            // places its markers and zoom buttons inside that panel.
            Minimap(Layout(Make("Interface", ui).transform));
            PlayerView(Make("PlayerView", ui).transform);
            Facecam();
            // The debug overlays: a text each, written by its component.
            Make<TextMeshProUGUI>("FPS", ui).gameObject.AddComponent<GetFPS>();
            // Each overlay is a text with its component on the same object, e.g. ConnectionInfo's
            // TextMeshProUGUI and GetConnectionInfo share one GameObject.
            Make<TextMeshProUGUI>("IngameDebugInfo", ui).gameObject.AddComponent<GetIngameDebugInfo>();
            Make<TextMeshProUGUI>("ConnectionInfo", ui).gameObject.AddComponent<GetConnectionInfo>();
        }

        /// <summary>
        /// The same three names serve as the mixer's exposed parameters, VolumeInitializer's keys
        /// and the volume rows' object names, so one name added here gets both a row and an initial
        /// value.
        /// </summary>
        static readonly string[] Volumes = { "MasterVolume", CGlobals.PREF_MUSIC, CGlobals.PREF_SOUND };

        /// <summary>The settings window's rows: selects, toggles and sliders with their UISettings* components, the tutorial reset.</summary>
        public static void SettingsWindow(Transform t)
        {
            // The mixer asset: its exposed volumes start at 0 dB.
            AudioMixer mixer = new AudioMixer { name = "MainMixer" };
            // Each exposed parameter is set to 0, which is the top of the -50 to 0 range the
            // volume sliders get below.
            foreach (string volume in Volumes) mixer.SetFloat(volume, 0f);
            VolumeInitializer init = Make<VolumeInitializer>("VolumeInitializer", t);
            (init.AudioMixer, init.VolumeKeys) = (mixer, Volumes);
            // The options come from Enum.GetNames, so the list follows the order in which
            // ELanguages declares its members and grows with that enum.
            Select<UISettingsLanguageSelect>("LanguageSelect", t, Enum.GetNames(typeof(SGLocalizationManager.ELanguages)));
            Select<UISettingsQualitySelect>("QualitySelect", t, new[] { "Lowest", "Low", "Medium", "High", "Higher", "Highest" });
            // Each toggle setting is a pair of siblings: the component's object, and a separate
            // Toggle object it points at through TargetToggle.
            Make<UISettingsVSync>("VSync", t).TargetToggle = Make<Toggle>("VSyncToggle", t);
            Make<UISettingsAudioMuting>("AudioMuting", t).TargetToggle = Make<Toggle>("AudioMutingToggle", t);
            Make<UISettingsVitalBarNames>("VitalBarNames", t).TargetToggle = Make<Toggle>("VitalBarNamesToggle", t);
            // The tutorial reset is an extended button with a TutorialResetButton on the same
            // object.
            Make<UIButtonExtended>("BtnResetTutorial", t).gameObject.AddComponent<TutorialResetButton>();
            foreach (string volume in Volumes)
            {
                // One row per volume, named after its parameter; each row shares the one mixer,
                // e.g. the MasterVolume row holds the mixer and MasterVolume with a -50 to 0
                // slider.
                UISettingsVolume v = Make<UISettingsVolume>(volume, t);
                (v.AudioMixer, v.VolumeVariable) = (mixer, volume);
                (v.TargetSlider, v.TargetValueText) = SettingsSlider(volume, t, -50, 0);
            }
            // The rows come from the enum, so each CameraValues member gets a Camera{value} row
            // with a 0.1 to 5 slider, and a member added to the enum gets a row with no change
            // here.
            foreach (UISettingsCamera.CameraValues value in Enum.GetValues(typeof(UISettingsCamera.CameraValues)))
            {
                UISettingsCamera c = Make<UISettingsCamera>("Camera" + value, t);
                c.ValueType = value;
                (c.TargetSlider, c.TargetValueText) = SettingsSlider("Camera" + value, t, 0.1f, 5);
            }
            // Invert options get a toggle instead of a slider, named Camera{type}Toggle.
            foreach (UISettingsInvertOption.EInvertType type in Enum.GetValues(typeof(UISettingsInvertOption.EInvertType)))
            {
                UISettingsInvertOption o = Make<UISettingsInvertOption>("Camera" + type, t);
                (o.InvertType, o.TargetToggle) = (type, Make<Toggle>("Camera" + type + "Toggle", t));
            }
            // Engine rows follow the same pattern with a 1 to 200 slider, named Engine{value}.
            foreach (UISettingsEngine.EngineValues value in Enum.GetValues(typeof(UISettingsEngine.EngineValues)))
            {
                UISettingsEngine e = Make<UISettingsEngine>("Engine" + value, t);
                e.ValueType = value;
                (e.TargetSlider, e.TargetValueText) = SettingsSlider("Engine" + value, t, 1, 200);
            }
        }

        /// <summary>A movable HUD panel (its drag marker hidden until shown) and the layout buttons.</summary>
        /// <summary>The widgets bound to the local player: name, gold, experience, the vital bars, buffs and crosshair.</summary>
        static void PlayerView(Transform t)
        {
            // Each widget is a text or an image with its binding component added on the same
            // object.
            Make<TextMeshProUGUI>("PlayerName", t).gameObject.AddComponent<UIGetName>();
            Make<TextMeshProUGUI>("Gold", t).gameObject.AddComponent<UIGetGold>();
            Make<Image>("EXPBar", t).gameObject.AddComponent<UIGetEXP>();
            // Five bars in this order, each named Bar plus the stat, e.g. BarMana, with the
            // children Fill, OverlayA, OverlayB and Numbers.
            foreach (EStatType stat in new[] { EStatType.Life, EStatType.Mana, EStatType.Adrenaline, EStatType.Focus, EStatType.Stamina })
            {
                VitalBar bar = Make<VitalBar>("Bar" + stat, t);
                Transform b = bar.transform;
                (bar.FillBar, bar.OverlayA, bar.OverlayB) = (Make<Image>("Fill", b), Make<Image>("OverlayA", b), Make<Image>("OverlayB", b));
                bar.TextNumbers = Make<TextMeshProUGUI>("Numbers", b);
                // The stat passed to UIConnectVitalBar is the only thing that differs between how
                // the five bars are built.
                bar.gameObject.AddComponent<UIConnectVitalBar>().VitalStat = stat;
            }
            // The buffs' slots (Prefab/UI/BuffSlot) and the crosshair the aiming classes show.
            Make("BuffList", t).AddComponent<UIConnectBuffList>();
            Make<Image>("Crosshair", t).gameObject.AddComponent<UIConnectCrosshair>();
            // The interact prompt shown while a drop or an object is in reach.
            InteractionHint hint = Make<InteractionHint>("InteractionHint", t);
            // The prompt container is a child of the hint, and the text is a child of the
            // container.
            hint.Container = Make("Prompt", hint.transform);
            hint.Text = Make<TextMeshProUGUI>("Text", hint.Container.transform);
            (hint.BlinkFromColor, hint.BlinkToColor) = (Color.white, Color.yellow);
        }

        /// <summary>The character window's portrait: a camera on a preview model, rendered while the window is shown.</summary>
        static void Facecam()
        {
            // The facecam camera is made with no parent; the preview model is its child and the
            // hair object is the model's child.
            HumanFacecamHelper facecam = Make<Camera>("FacecamCamera").gameObject.AddComponent<HumanFacecamHelper>();
            facecam.Customization = Make<PlayerCustomization>("FacecamModel", facecam.transform);
            GameObject hair = Make("Hair", facecam.Customization.transform);
            hair.AddComponent<MeshRenderer>();
            // ColorMultiply is mid grey at full alpha: each RGB channel 0.5, alpha 1.
            hair.AddComponent<CustomHairColor>().ColorMultiply = new Color(0.5f, 0.5f, 0.5f, 1f);
            // GameObject.Find only finds active objects, here those named IngameMenuScreen and
            // WindowCharacter; if they are not built yet Find returns null and the GetComponent
            // call throws, so the screens and windows must exist before this runs.
            IngameMenuScreen screen = GameObject.Find("IngameMenuScreen").GetComponent<IngameMenuScreen>();
            // Subscribing with += keeps any handlers already on onTransitionComplete.
            GameObject.Find("WindowCharacter").GetComponent<UIWindow>().onTransitionComplete += screen.CharacterWindow;
        }

        static Transform Layout(Transform t)
        {
            // The panel starts at anchored position (200, 200) with a 100 by 100 size, and
            // UIPositionSaver is attached with the Minimap key and HideableMarker on.
            GameObject panel = Make("MinimapPanel", t);
            RectTransform rect = panel.AddComponent<RectTransform>();
            (rect.anchoredPosition, rect.sizeDelta) = (new Vector2(200, 200), new Vector2(100, 100));
            UIPositionSaver saver = panel.AddComponent<UIPositionSaver>();
            (saver.UISaveKey, saver.HideableMarker) = (UIPositionSaver.EUISaveKey.Minimap, true);
            // The drag handle sits under DragMarker inside the panel, so disabling DragMarker also
            // disables the handle.
            Make<UIDragObject>("DragHandle", Make("DragMarker", panel.transform).transform);
            // The show button sets Show to true; the hide button keeps the component's default.
            Make<UIButtonExtended>("BtnShowMarkers", t).gameObject.AddComponent<InterfaceMoveToggleButton>().Show = true;
            Make<UIButtonExtended>("BtnHideMarkers", t).gameObject.AddComponent<InterfaceMoveToggleButton>();
            Make<UIButtonExtended>("BtnResetInterface", t).gameObject.AddComponent<InterfaceResetButton>();
            // It returns the panel rather than Interface, which is why Minimap's markers and zoom
            // buttons end up inside the movable panel.
            return panel.transform;
        }

        /// <summary>The minimap: a top-down orthographic camera over the player, its markers under the panel, the zoom buttons.</summary>
        static void Minimap(Transform panel)
        {
            Camera camera = Make<Camera>("MinimapCamera");
            (camera.orthographic, camera.transform.rotation) = (true, Quaternion.Euler(90, 0, 0));
            // The camera renders into a new 512 by 512 texture with a 16-bit depth buffer instead
            // of to the screen.
            camera.targetTexture = new RenderTexture(512, 512, 16);
            MinimapHelper minimap = camera.gameObject.AddComponent<MinimapHelper>();
            minimap.HeightDiff = 50;
            // The markers are a RectTransform under the panel, so they move with it.
            minimap.MarkerParent = Make("Markers", panel).AddComponent<RectTransform>();
            Make<Button>("BtnMinimapPlus", panel).onClick.AddListener(minimap.DistancePlus);
            Make<Button>("BtnMinimapMinus", panel).onClick.AddListener(minimap.DistanceMinus);
        }

        static void Select<T>(string name, Transform parent, string[] options) where T : Component
        {
            // The options are added before T is attached, and T sits on the same object as the
            // select field.
            UISelectField field = Make<UISelectField>(name, parent);
            field.options.AddRange(options);
            field.gameObject.AddComponent<T>();
        }

        static (Slider, TextMeshProUGUI) SettingsSlider(string name, Transform parent, float min, float max)
        {
            // Returns the slider and a value text as siblings under parent, named name plus Slider
            // and name plus Value, e.g. MasterVolumeSlider and MasterVolumeValue.
            Slider slider = Make<Slider>(name + "Slider", parent);
            (slider.minValue, slider.maxValue) = (min, max);
            return (slider, Make<TextMeshProUGUI>(name + "Value", parent));
        }
    }
}
