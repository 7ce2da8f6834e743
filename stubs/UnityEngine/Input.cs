// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Used = 12,
        repaint = Repaint,
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon, Comma, Period, Minus, Equals, Slash,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightApple, LeftApple,
    }

    public partial class Event
    {
        /// <summary>
        /// This starts as a Layout event rather than null; in Unity, Event.current is null outside
        /// OnGUI calls.
        /// </summary>
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public EventType type { get; internal set; }
        public Vector2 mousePosition { get; internal set; }
        internal int button;
        internal KeyCode keyCode;
        internal float wheel;
    }

    public static partial class Screen
    {
        /// <summary>
        /// These are fixed at 1024 by 700 unless set internally; Unity reports the real screen
        /// size.
        /// </summary>
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 700;
        /// <summary>
        /// This is only stored and the cursor is never hidden, unlike Unity.
        /// </summary>
        public static bool showCursor { get; set; } = true;
    }

    // The devices, played by the scripted user (InputScript). The pointer is kept in script coordinates
    // (pixels, origin top left); mousePosition reports it with the origin bottom left as the engine does.
    public static partial class Input
    {
        internal static Vector2 s_Pointer = new Vector2(-1, -1), s_PrevPointer = new Vector2(-1, -1); // off screen until the script moves it
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly bool[] s_Btn = new bool[3], s_BtnDown = new bool[3], s_BtnUp = new bool[3];
        static float s_Wheel;

        // What the script asks for the next frame (applied by BeginFrame).
        internal static Vector2? s_NextPointer;
        internal static readonly List<KeyCode> s_NextDown = new List<KeyCode>(), s_NextUp = new List<KeyCode>();
        internal static int s_NextPress = -1, s_NextRelease = -1;
        internal static float s_NextWheel;
        internal static bool s_NextClick; // a scripted click: a MouseUp event with no button state change

        // This frame's input event for the GUI (null if none).
        internal static Event s_FrameEvent;

        internal static void BeginFrame()
        {
            if (s_NextPointer.HasValue) s_Pointer = s_NextPointer.Value;
            s_NextPointer = null;
            s_FrameEvent = null;
            foreach (KeyCode k in s_NextDown) { if (s_Held.Add(k)) s_Down.Add(k); }
            foreach (KeyCode k in s_NextUp) { if (s_Held.Remove(k)) s_Up.Add(k); }
            if (s_NextPress >= 0 && s_NextPress < 3 && !s_Btn[s_NextPress]) { s_Btn[s_NextPress] = true; s_BtnDown[s_NextPress] = true; }
            if (s_NextRelease >= 0 && s_NextRelease < 3 && s_Btn[s_NextRelease]) { s_Btn[s_NextRelease] = false; s_BtnUp[s_NextRelease] = true; }
            s_Wheel = s_NextWheel;
            // At most one GUI event is made per frame, in this order of priority, and several keys
            // give one KeyDown; Unity sends one event per key.
            if (s_NextPress >= 0) s_FrameEvent = new Event { type = EventType.MouseDown, button = s_NextPress };
            else if (s_NextRelease >= 0) s_FrameEvent = new Event { type = EventType.MouseUp, button = s_NextRelease };
            else if (s_NextDown.Count > 0) s_FrameEvent = new Event { type = EventType.KeyDown, keyCode = s_NextDown[s_NextDown.Count - 1] };
            else if (s_NextUp.Count > 0) s_FrameEvent = new Event { type = EventType.KeyUp, keyCode = s_NextUp[s_NextUp.Count - 1] };
            else if (s_Wheel != 0) s_FrameEvent = new Event { type = EventType.ScrollWheel, wheel = s_Wheel };
            else if ((s_Pointer.x != s_PrevPointer.x || s_Pointer.y != s_PrevPointer.y) && (s_Btn[0] || s_Btn[1] || s_Btn[2]))
                s_FrameEvent = new Event { type = EventType.MouseDrag, button = s_Btn[0] ? 0 : s_Btn[1] ? 1 : 2 };
            else if (s_NextClick) s_FrameEvent = new Event { type = EventType.MouseUp, button = 0 };
            s_NextDown.Clear(); s_NextUp.Clear();
            s_NextPress = s_NextRelease = -1; s_NextWheel = 0; s_NextClick = false;
        }

        internal static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            for (int i = 0; i < 3; i++) { s_BtnDown[i] = false; s_BtnUp[i] = false; }
            s_Wheel = 0;
            s_PrevPointer = s_Pointer;
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_Btn[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_BtnDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && s_BtnUp[button];
        public static Vector3 mousePosition => new Vector3(s_Pointer.x, Screen.height - s_Pointer.y, 0);

        // Pointer motion this frame in pixels times 0.1 ("Mouse Y" positive upwards); the wheel as scripted.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return (s_Pointer.x - s_PrevPointer.x) * 0.1f;
                case "Mouse Y": return -(s_Pointer.y - s_PrevPointer.y) * 0.1f;
                case "Mouse ScrollWheel": return s_Wheel;
                // Other names read 0, even Horizontal; Unity reads that from keys and throws for
                // an axis not set up.
                default: return 0;
            }
        }
    }
}
