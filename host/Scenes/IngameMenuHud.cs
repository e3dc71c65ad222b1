// The IngameMenu scene's HUD part: the settings window.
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
            SettingsWindow(Make("SettingsWindow").transform);
        }

        static readonly string[] Volumes = { "MasterVolume", CGlobals.PREF_MUSIC, CGlobals.PREF_SOUND };

        /// <summary>The settings window's rows: selects, toggles and sliders with their UISettings* components.</summary>
        public static void SettingsWindow(Transform t)
        {
            // The mixer asset: its exposed volumes start at 0 dB.
            AudioMixer mixer = new AudioMixer { name = "MainMixer" };
            foreach (string volume in Volumes) mixer.SetFloat(volume, 0f);
            VolumeInitializer init = Make<VolumeInitializer>("VolumeInitializer", t);
            (init.AudioMixer, init.VolumeKeys) = (mixer, Volumes);
            Select<UISettingsLanguageSelect>("LanguageSelect", t, Enum.GetNames(typeof(SGLocalizationManager.ELanguages)));
            Select<UISettingsQualitySelect>("QualitySelect", t, new[] { "Lowest", "Low", "Medium", "High", "Higher", "Highest" });
            Make<UISettingsVSync>("VSync", t).TargetToggle = Make<Toggle>("VSyncToggle", t);
            Make<UISettingsAudioMuting>("AudioMuting", t).TargetToggle = Make<Toggle>("AudioMutingToggle", t);
            Make<UISettingsVitalBarNames>("VitalBarNames", t).TargetToggle = Make<Toggle>("VitalBarNamesToggle", t);
            foreach (string volume in Volumes)
            {
                UISettingsVolume v = Make<UISettingsVolume>(volume, t);
                (v.AudioMixer, v.VolumeVariable) = (mixer, volume);
                (v.TargetSlider, v.TargetValueText) = SettingsSlider(volume, t, -50, 0);
            }
            foreach (UISettingsCamera.CameraValues value in Enum.GetValues(typeof(UISettingsCamera.CameraValues)))
            {
                UISettingsCamera c = Make<UISettingsCamera>("Camera" + value, t);
                c.ValueType = value;
                (c.TargetSlider, c.TargetValueText) = SettingsSlider("Camera" + value, t, 0.1f, 5);
            }
            foreach (UISettingsInvertOption.EInvertType type in Enum.GetValues(typeof(UISettingsInvertOption.EInvertType)))
            {
                UISettingsInvertOption o = Make<UISettingsInvertOption>("Camera" + type, t);
                (o.InvertType, o.TargetToggle) = (type, Make<Toggle>("Camera" + type + "Toggle", t));
            }
            foreach (UISettingsEngine.EngineValues value in Enum.GetValues(typeof(UISettingsEngine.EngineValues)))
            {
                UISettingsEngine e = Make<UISettingsEngine>("Engine" + value, t);
                e.ValueType = value;
                (e.TargetSlider, e.TargetValueText) = SettingsSlider("Engine" + value, t, 1, 200);
            }
        }

        static void Select<T>(string name, Transform parent, string[] options) where T : Component
        {
            UISelectField field = Make<UISelectField>(name, parent);
            field.options.AddRange(options);
            field.gameObject.AddComponent<T>();
        }

        static (Slider, TextMeshProUGUI) SettingsSlider(string name, Transform parent, float min, float max)
        {
            Slider slider = Make<Slider>(name + "Slider", parent);
            (slider.minValue, slider.maxValue) = (min, max);
            return (slider, Make<TextMeshProUGUI>(name + "Value", parent));
        }
    }
}
