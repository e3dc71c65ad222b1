// The engine player: the first scene, the scene tables and the typed input device.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Player
    {
        /// <summary>Builds the first scene: the object with ManagerUpdater and StartupScript.</summary>
        public static GameObject Boot()
        {
            SceneManager.SceneBuilder = Scenes.Build;
            // The project's layer collision matrix: the crafting-range and interaction-range triggers meet only entities,
            // so projectiles (on the default layer) fly through them.
            foreach (string range in new[] { "CraftingTable", "Ignore Raycast" })
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer(range));
            // The project's input settings (Unity's Input Manager): the axes the game reads.
            Input.SetAxisKeys("MoveH", new[] { KeyCode.D, KeyCode.RightArrow }, new[] { KeyCode.A, KeyCode.LeftArrow });
            Input.SetAxisKeys("MoveV", new[] { KeyCode.W, KeyCode.UpArrow }, new[] { KeyCode.S, KeyCode.DownArrow });
            Input.SetMouseAxis("Mouse X", 0);
            Input.SetMouseAxis("Mouse Y", 1);
            Prefabs.Install();
            SceneManager.LoadScene("Startup");
            GameObject startup = new GameObject("Startup");
            startup.SetActive(false);
            startup.AddComponent<ManagerUpdater>();
            StartupScript script = startup.AddComponent<StartupScript>();
            script.GoToScene = "MainMenu";
            script.UseSteamLib = true;
            startup.SetActive(true);
            return startup;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !PlayerLoopRunner.QuitRequested; i++) Frame();
        }

        public static void Shutdown()
        {
            Application.Quit();
            PlayerLoopRunner.Shutdown();
        }

        /// <summary>Carries out one typed line; returns the number of frames to wait after it.</summary>
        public static int Execute(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return 0;
            string arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "wait": return int.TryParse(arg, out int n) ? n : 1;
                case "click": Click(arg); return 1;
                case "type":
                    string[] field = arg.Split(' ', 2);
                    Type(field[0], field.Length > 1 ? field[1] : ""); return 1;
                case "key":
                case "hold":
                    string[] hold = arg.Split(' ');
                    int frames = hold.Length > 1 ? int.Parse(hold[1]) : 1;
                    Input.SetKey(Key(hold[0]), true);
                    held.Add((Key(hold[0]), frames));
                    return frames;
                case "mouse": Mouse(arg); return 1;
                case "scene": TestScenes.Open(arg); return 1;
                case "edit": PlayerLoopRunner.EditMode = true; TestScenes.Open(arg); return 1;
                case "quit": Application.Quit(); return 0;
                default: Debug.LogWarning("Unknown input: " + line); return 0;
            }
        }

        static readonly List<(KeyCode key, int frames)> held = new List<(KeyCode, int)>();

        /// <summary>One frame of the device: keys held long enough are let go, then the frame runs.</summary>
        public static void Frame()
        {
            PlayerLoopRunner.RunFrame();
            for (int i = held.Count - 1; i >= 0; i--)
            {
                var (key, frames) = held[i];
                held[i] = (key, frames - 1);
                if (frames > 1) continue;
                Input.SetKey(key, false);
                held.RemoveAt(i);
            }
        }

        // The mouse's motion for one frame: the axes "Mouse X" and "Mouse Y".
        static void Mouse(string arg)
        {
            float[] d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Input.SetMouseMotion(new Vector2(d[0], d[1]));
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        public static GameObject FindActive(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static void Click(string name)
        {
            GameObject target = FindActive(name);
            if (target == null) { Debug.LogWarning("No button named " + name); return; }
            // A left click, as the pointer gives it: a disabled button or toggle ignores it.
            foreach (UnityEngine.EventSystems.IPointerClickHandler handler in target.GetComponents<Selectable>().OfType<UnityEngine.EventSystems.IPointerClickHandler>())
                handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        }

        public static void Type(string name, string text)
        {
            GameObject target = FindActive(name);
            if (target == null) { Debug.LogWarning("No field named " + name); return; }
            TMPro.TMP_InputField tmp = target.GetComponent<TMPro.TMP_InputField>();
            if (tmp == null) { Debug.LogWarning("No input field on " + name); return; }
            tmp.text = "";
            tmp.TypeText(text);
            tmp.Submit();
        }
    }
}
