// The MainMenu scene: the main screen, and the helpers the menu tables share (buttons, fields, toggles, texts).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void MainMenu()
        {
            Make<MainMenuScreen>("MainMenuScreen");
        }

        // Menu helpers: a button or input field calling a handler, a toggle in a group.
        static T MenuButton<T>(string name, Transform parent, UnityAction handler) where T : Button
        {
            T button = Make<T>(name, parent);
            if (handler != null) button.onClick.AddListener(handler);
            return button;
        }

        static TMP_InputField MenuInput(string name, Transform parent, UnityAction handler)
        {
            TMP_InputField field = Make<TMP_InputField>(name, parent);
            field.onValueChanged.AddListener(_ => handler());
            return field;
        }

        static Toggle MenuToggle(string name, Transform parent, ToggleGroup group, bool on, UnityAction handler)
        {
            Toggle toggle = Make<Toggle>(name, parent);
            toggle.SetIsOnWithoutNotify(on);
            toggle.group = group;
            toggle.onValueChanged.AddListener(_ => handler());
            return toggle;
        }

        static TextMeshProUGUI MenuText(string name, Transform parent) => Make<TextMeshProUGUI>(name, parent);
    }
}
