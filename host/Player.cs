// The engine player: the first scene, the scene tables and the typed input device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
                case "scene": PlayerLoopRunner.EditMode = false; if (arg != "") TestScenes.Open(arg); return 1;
                case "edit": PlayerLoopRunner.EditMode = true; TestScenes.Open(arg); return 1;
                case "focus": PlayerLoopRunner.RaiseFocus(arg.Trim().ToLowerInvariant() != "off"); return 1;
                case "set": Set(arg); return 0;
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

        /// <summary>The inspector: "OBJ COMP FIELD VALUE" sets a field the inspector shows (public or [SerializeField], not hidden) of the
        /// component COMP on the active object OBJ. VALUE: a number, true/false, text, an enum name, "x,y[,z]" for a vector,
        /// "r,g,b[,a]" for a colour, a scene object's name or else a Resources path for an object reference (none for None).</summary>
        public static void Set(string line)
        {
            string[] a = line.Split(' ', 4);
            Component comp = a.Length < 3 ? null : FindActive(a[0])?.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == a[1]);
            FieldInfo field = comp?.GetType().GetField(a[2], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.IsNotSerialized || field.IsDefined(typeof(HideInInspector))) { Debug.LogWarning("No inspector field: " + line); return; }
            object Value(Type type, string text)
            {
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    UnityEngine.Object found = text == "" ? null : (UnityEngine.Object)FindActive(text) ?? Resources.Load(text, typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type);
                    return found is GameObject go && type != typeof(GameObject) ? go.GetComponent(type) : found;
                }
                if (type.IsValueType && type.Namespace == "UnityEngine")
                    return Activator.CreateInstance(type, text.Split(',').Select(f => (object)float.Parse(f, CultureInfo.InvariantCulture)).ToArray());
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            try { field.SetValue(comp, Value(field.FieldType, a.Length > 3 ? a[3] : "")); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException || e is MissingMethodException)
            { Debug.LogWarning("Cannot set " + line + ": " + e.Message); }
        }
    }
}
