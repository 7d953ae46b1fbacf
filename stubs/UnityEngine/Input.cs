// Stand-in for the Unity engine's Input and GUI. Keys, mouse buttons, touches and GUI buttons are
// pressed by the tests or the host part (PressKey, SetKey, SetTouches, GUI.Click); a press shows
// from the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        /// <summary>
        /// Only this handful of Unity's key codes is defined, with Unity's numbers, so other keys
        /// cannot be named in this stub.
        /// </summary>
        None = 0, Return = 13, Escape = 27, KeypadEnter = 271, UpArrow = 273, DownArrow = 274,
        RightArrow = 275, LeftArrow = 276, LeftShift = 304, RightControl = 305, LeftControl = 306,
        LeftAlt = 308, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, JoystickButton0 = 330,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();
        static Touch[] s_Touches = new Touch[0], s_PendingTouches;

        /// <summary>
        /// Settable here so tests can place the pointer, unlike Unity, where mousePosition is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        /// <summary>Down from the next frame until SetKey(key, false).</summary>
        public static void SetKey(KeyCode key, bool down) { s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, down)); }

        /// <summary>Down in the next frame, up in the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            SetKey(key, false);
        }

        /// <summary>The touches seen from the next frame on.</summary>
        public static void SetTouches(params Touch[] touches) { s_PendingTouches = touches; }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            var later = new List<KeyValuePair<KeyCode, bool>>();
            foreach (var e in s_Pending)
            {
                bool seen = s_Down.Contains(e.Key) || s_Up.Contains(e.Key);
                if (seen) { later.Add(e); continue; }
                if (e.Value && s_Held.Add(e.Key)) s_Down.Add(e.Key);
                if (!e.Value && s_Held.Remove(e.Key)) s_Up.Add(e.Key);
            }
            s_Pending.Clear();
            s_Pending.AddRange(later);
            if (s_PendingTouches != null) s_Touches = s_PendingTouches;
            s_PendingTouches = null;
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Pending.Clear();
            s_Touches = new Touch[0];
            s_PendingTouches = null;
            mousePosition = Vector3.zero;
        }
    }

    public static class GUI
    {
        static readonly HashSet<string> s_Clicks = new HashSet<string>();
        static readonly HashSet<string> s_Pending = new HashSet<string>();

        /// <summary>Clicks the button with this label in the next frame's OnGUI.</summary>
        public static void Click(string label) { s_Pending.Add(label); }

        /// <summary>
        /// Nothing is drawn and position is ignored here, unlike Unity: every Button with a label
        /// passed to Click returns true throughout the next frame's single OnGUI pass.
        /// </summary>
        public static bool Button(Rect position, string text) { return s_Clicks.Contains(text); }

        internal static void Reset()
        {
            s_Clicks.Clear();
            s_Pending.Clear();
        }

        internal static void BeginFrame()
        {
            s_Clicks.Clear();
            s_Clicks.UnionWith(s_Pending);
            s_Pending.Clear();
        }
    }
}
