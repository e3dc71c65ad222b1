// Stand-in for the Unity engine (UnityEngine): Input reporting only what the host feeds it, with the project's input settings (axes); KeyCode.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<string> s_held = new HashSet<string>(), s_down = new HashSet<string>(), s_up = new HashSet<string>();
        // The project's input settings (Unity's Input Manager): an axis is its positive keys minus its negative keys, or the mouse's motion.
        static readonly Dictionary<string, (KeyCode[] positive, KeyCode[] negative, int mouse)> s_axes = new Dictionary<string, (KeyCode[], KeyCode[], int)>();
        static Vector2 s_scroll, s_mouse;

        static void Set(string id, bool down)
        {
            if (down ? !s_held.Add(id) : !s_held.Remove(id)) return;
            (down ? s_down : s_up).Add(id);
        }
        // The mouse-button KeyCodes are the mouse's buttons.
        static string Id(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 ? "m" + (key - KeyCode.Mouse0) : "k" + (int)key;
        public static void SetKey(KeyCode key, bool down) => Set(Id(key), down);
        public static void SetButton(string buttonName, bool down) => Set("b" + buttonName, down);
        public static void SetAxisKeys(string axisName, KeyCode[] positive, KeyCode[] negative) => s_axes[axisName] = (positive, negative, -1);
        public static void SetMouseAxis(string axisName, int mouseAxis) => s_axes[axisName] = (null, null, mouseAxis);
        public static void SetMouseMotion(Vector2 delta) => s_mouse = delta;
        public static void SetMouseScrollDelta(Vector2 delta) => s_scroll = delta;
        public static void ResetAll() { s_held.Clear(); s_down.Clear(); s_up.Clear(); s_scroll = s_mouse = default; }
        internal static void EndFrame() { s_down.Clear(); s_up.Clear(); s_scroll = s_mouse = default; }

        public static bool GetKey(KeyCode key) => s_held.Contains(Id(key));
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(Id(key));
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(Id(key));
        public static bool GetMouseButton(int button) => s_held.Contains("m" + button);
        public static bool GetMouseButtonDown(int button) => s_down.Contains("m" + button);
        public static bool GetMouseButtonUp(int button) => s_up.Contains("m" + button);
        /// <summary>
        /// An unknown button name never throws here; Unity throws an ArgumentException for one
        /// missing from the input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => s_held.Contains("b" + buttonName);
        public static bool GetButtonDown(string buttonName) => s_down.Contains("b" + buttonName);
        public static float GetAxis(string axisName)
        {
            // An axis never set up gives 0 in this stub, where Unity throws an ArgumentException
            // for an axis missing from the input settings.
            if (!s_axes.TryGetValue(axisName, out var axis)) return 0f;
            if (axis.mouse >= 0) return s_mouse[axis.mouse];
            // Key axes jump straight to -1, 0 or 1 with no sensitivity or gravity smoothing,
            // unlike Unity's GetAxis; both sides held gives 0.
            return (axis.positive.Any(GetKey) ? 1f : 0f) - (axis.negative.Any(GetKey) ? 1f : 0f);
        }
        public static Vector2 mouseScrollDelta => s_scroll;
    }

    // The keyboard's keys, with the engine's numbering.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}
