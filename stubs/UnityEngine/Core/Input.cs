// Stand-in for Unity's Input (UnityEngine): keys, mouse, axes and touches as the host sets them (Set* methods), with per-frame Down/Up edges;
// the engine's OnMouseDown/OnMouseUp messages from the mouse button.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();
        static readonly string[] frameAxes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

        // ---- host side: state for the next Tick (edges last one frame; touches Began→Stationary, Ended/Canceled dropped after a frame;
        //      the "Mouse X", "Mouse Y" and "Mouse ScrollWheel" axes are per-frame deltas, other axes hold until set again) ----
        public static Vector3 mousePosition { get; set; }
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            else if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        // ---- script side ----
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => held.Contains(KeyFromName(name));
        public static bool GetKeyDown(string name) => down.Contains(KeyFromName(name));
        public static bool GetKeyUp(string name) => up.Contains(KeyFromName(name));
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that has never been set reads 0 here, where Unity throws an ArgumentException
        /// for an axis that the Input Manager does not define.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static Touch[] touches => touchList.ToArray();
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];

        static KeyCode KeyFromName(string name)
        {
            switch (name = name.Trim().ToLowerInvariant())
            {
                case "enter": return KeyCode.KeypadEnter;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
            }
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            if (name.Length == 3 && name[0] == '[' && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            // A name that matches no key gives KeyCode.None, so the string overloads of GetKey,
            // GetKeyDown and GetKeyUp answer false, where Unity throws an ArgumentException for an
            // unknown key name.
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
        }

        // The engine's mouse messages: a left press over a collider that no NGUI widget has under the pointer sends OnMouseDown to it
        // (to its body's object when it moves with one), seen from Camera.main; the release sends OnMouseUp to the same object.
        static GameObject mouseTarget;
        /// <summary>
        /// Only OnMouseDown and OnMouseUp are sent here, while Unity also sends OnMouseEnter,
        /// OnMouseOver, OnMouseExit, OnMouseDrag and OnMouseUpAsButton.
        /// </summary>
        internal static void SendMouseEvents()
        {
            if (GetMouseButtonDown(0))
            {
                var cam = Camera.main;
                var hover = UICamera.hoveredObject;
                mouseTarget = null;
                if (cam != null && (hover == null || hover == UICamera.fallThrough)
                    && Physics.Raycast(cam.ScreenPointToRay(mousePosition), out var hit, cam.farClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers))
                {
                    var body = hit.collider.Body;
                    mouseTarget = body ? body.gameObject : hit.collider.gameObject;
                    mouseTarget.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                }
            }
            if (GetMouseButtonUp(0) && mouseTarget)
            {
                var target = mouseTarget;
                mouseTarget = null;
                target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (var a in frameAxes) axes.Remove(a);
            for (int i = touchList.Count - 1; i >= 0; i--)
            {
                var t = touchList[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) touchList.RemoveAt(i);
                else if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved) { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; touchList[i] = t; }
            }
        }
        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touchList.Clear();
            mousePosition = Vector3.zero; mouseTarget = null;
        }
    }
}
