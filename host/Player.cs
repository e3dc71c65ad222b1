// The engine player: the first scene, the scene tables and the typed input device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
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
            Remote.Reset();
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
                case "click":
                    string[] click = arg.Split(' ');
                    Click(click[0], click.Length > 1 ? click[1] : ""); return 1;
                case "drag":
                    string[] drag = arg.Split(' ');
                    Drag(drag[0], drag.Length == 2 ? drag[1] : null, drag.Length > 2 ? new Vector2(float.Parse(drag[1], CultureInfo.InvariantCulture), float.Parse(drag[2], CultureInfo.InvariantCulture)) : Vector2.zero);
                    return 1;
                case "down": Input.SetKey(Key(arg), true); return 0;
                case "up": Input.SetKey(Key(arg), false); return 0;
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
                case "scene": PlayerLoopRunner.EditMode = false; if (arg != "") TestScenes.Open(arg); return 1;
                case "edit": PlayerLoopRunner.EditMode = true; TestScenes.Open(arg); return 1;
                case "focus": PlayerLoopRunner.RaiseFocus(arg.Trim().ToLowerInvariant() != "off"); return 1;
                case "set": Set(arg); return 0;
                case "remote": return Remote.Execute(arg);
                case "quit": Application.Quit(); return 0;
                default: Debug.LogWarning("Unknown input: " + line); return 0;
            }
        }

        static readonly List<(KeyCode key, int frames)> held = new List<(KeyCode, int)>();

        /// <summary>One frame of the device: keys held long enough are let go, then the frame runs.</summary>
        public static void Frame()
        {
            PlayerLoopRunner.RunFrame();
            Remote.Frame();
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
            float[] d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Input.SetMouseMotion(new Vector2(d[0], d[1]));
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        /// <summary>The active object named NAME, or with NAME#I the I-th of them (from 1) in scene order.</summary>
        public static GameObject FindActive(string name)
        {
            string[] parts = name.Split('#');
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.name == parts[0] && g.activeInHierarchy).ElementAtOrDefault(parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0);
        }

        /// <summary>Sends a pointer event as the event system does: to each active handler on the object, or on its
        /// nearest parent that has one.</summary>
        static void Send<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                T[] handlers = t.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
                foreach (T handler in handlers) call(handler);
                if (handlers.Length > 0) return;
            }
        }

        /// <summary>A click (left, right or middle; a double click is a first click and a second one with the count 2): every click handler
        /// of the object hears it; a disabled button or toggle ignores it.</summary>
        public static void Click(string name, string how = "")
        {
            GameObject target = FindActive(name);
            if (target == null) { Debug.LogWarning("No button named " + name); return; }
            var data = new PointerEventData(EventSystem.current) { pointerPress = target, button = how == "right" ? PointerEventData.InputButton.Right : how == "middle" ? PointerEventData.InputButton.Middle : PointerEventData.InputButton.Left };
            for (int count = 1; count <= (how == "double" ? 2 : 1); count++)
            {
                data.clickCount = count;
                Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            }
        }

        /// <summary>A left-button drag as the event system delivers it: pointer enter and press on FROM, begin-drag, drag (by the offset),
        /// the pointer leaving FROM, the release, the drop on TO (if any) and end-drag.</summary>
        public static void Drag(string from, string to, Vector2 offset)
        {
            GameObject source = FindActive(from), target = to == null ? null : FindActive(to);
            if (source == null || (to != null && target == null)) { Debug.LogWarning("No object named " + (source == null ? from : to)); return; }
            var data = new PointerEventData(EventSystem.current) { pointerPress = source, button = PointerEventData.InputButton.Left, delta = offset, dragging = true };
            Send<IPointerEnterHandler>(source, h => h.OnPointerEnter(data));
            Send<IPointerDownHandler>(source, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(source, h => h.OnBeginDrag(data));
            Send<IDragHandler>(source, h => h.OnDrag(data));
            Send<IPointerExitHandler>(source, h => h.OnPointerExit(data));
            Send<IPointerUpHandler>(source, h => h.OnPointerUp(data));
            if (target != null) Send<IDropHandler>(target, h => h.OnDrop(data));
            Send<IEndDragHandler>(source, h => h.OnEndDrag(data));
        }

        public static void Type(string name, string text)
        {
            GameObject target = FindActive(name);
            if (target == null) { Debug.LogWarning("No field named " + name); return; }
            // A slider takes the value, a select field the option with that text.
            Slider slider = target.GetComponent<Slider>();
            if (slider != null) { if (slider.IsInteractable()) slider.value = float.Parse(text, CultureInfo.InvariantCulture); return; }
            UISelectField select = target.GetComponent<UISelectField>();
            if (select != null) { if (select.IsInteractable()) select.SelectOptionByIndex(select.options.IndexOf(text)); return; }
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
            if (field == null || !TestScenes.Serialized(field) || field.IsDefined(typeof(HideInInspector))) { Debug.LogWarning("No inspector field: " + line); return; }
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
