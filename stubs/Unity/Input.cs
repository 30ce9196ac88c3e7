// Stand-in for Unity's Input (keys, mouse buttons and position, axes), KeyCode and Screen, written for this
// project. The start program plays the person at the keyboard: it calls HoldKey, ReleaseKey, TapKey, SetAxis,
// SetMousePosition, Click and TypeText between frames; the changes apply at the start of the next frame
// (Engine.InputBeginFrame) and GetKeyDown/GetKeyUp are true for that frame only (cleared by Engine.InputEndFrame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numeric values, for the keys of a keyboard and the mouse buttons.
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Delete = 127,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>
        {
            { "Horizontal", 0f }, { "Vertical", 0f }, { "Mouse X", 0f }, { "Mouse Y", 0f }, { "Mouse ScrollWheel", 0f }
        };
        // Changes the start program asked for, each with the frame it applies on.
        static readonly List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
        static readonly Dictionary<string, KeyCode> keyNames = KeyNames();
        static Vector3 mouse;
        // This frame's typed text (for the focused text field) and first key pressed (for Event.current).
        internal static string typedText;
        internal static KeyCode frameKey;

        static Dictionary<string, KeyCode> KeyNames()
        {
            Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
            {
                { "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "return", KeyCode.Return },
                { "pause", KeyCode.Pause }, { "escape", KeyCode.Escape }, { "space", KeyCode.Space },
                { "delete", KeyCode.Delete }, { "'", KeyCode.Quote }, { ",", KeyCode.Comma }, { "-", KeyCode.Minus },
                { ".", KeyCode.Period }, { "/", KeyCode.Slash }, { ";", KeyCode.Semicolon }, { "=", KeyCode.Equals },
                { "[", KeyCode.LeftBracket }, { "\\", KeyCode.Backslash }, { "]", KeyCode.RightBracket },
                { "`", KeyCode.BackQuote }, { "[.]", KeyCode.KeypadPeriod }, { "[/]", KeyCode.KeypadDivide },
                { "[*]", KeyCode.KeypadMultiply }, { "[-]", KeyCode.KeypadMinus }, { "[+]", KeyCode.KeypadPlus },
                { "enter", KeyCode.KeypadEnter }, { "equals", KeyCode.KeypadEquals },
                { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow },
                { "left", KeyCode.LeftArrow }, { "insert", KeyCode.Insert }, { "home", KeyCode.Home },
                { "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown },
                { "numlock", KeyCode.Numlock }, { "caps lock", KeyCode.CapsLock }, { "scroll lock", KeyCode.ScrollLock },
                { "right shift", KeyCode.RightShift }, { "left shift", KeyCode.LeftShift },
                { "right ctrl", KeyCode.RightControl }, { "left ctrl", KeyCode.LeftControl },
                { "right alt", KeyCode.RightAlt }, { "left alt", KeyCode.LeftAlt },
                { "right cmd", KeyCode.RightCommand }, { "left cmd", KeyCode.LeftCommand }
            };
            for (int i = 0; i < 26; i++)
                names[((char)('a' + i)).ToString()] = KeyCode.A + i;
            for (int i = 0; i < 10; i++)
            {
                names[i.ToString()] = KeyCode.Alpha0 + i;
                names["[" + i + "]"] = KeyCode.Keypad0 + i;
            }
            for (int i = 1; i <= 12; i++)
                names["f" + i] = KeyCode.F1 + (i - 1);
            for (int i = 0; i <= 6; i++)
                names["mouse " + i] = KeyCode.Mouse0 + i;
            return names;
        }

        /// <summary>The mouse in pixels, origin at the bottom left of the screen.</summary>
        public static Vector3 mousePosition { get { return mouse; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static bool GetKey(string name) { return Named(name, out KeyCode key) && GetKey(key); }
        public static bool GetKeyDown(string name) { return Named(name, out KeyCode key) && GetKeyDown(key); }
        public static bool GetKeyUp(string name) { return Named(name, out KeyCode key) && GetKeyUp(key); }

        // Unity throws on an unknown key name; the stand-in logs the same message and answers false.
        static bool Named(string name, out KeyCode key)
        {
            if (name != null && keyNames.TryGetValue(name, out key))
                return true;
            key = KeyCode.None;
            Debug.LogError("Input Key named: " + name + " is unknown");
            return false;
        }

        public static bool GetMouseButton(int button) { return MouseKey(button, out KeyCode key) && GetKey(key); }
        public static bool GetMouseButtonDown(int button) { return MouseKey(button, out KeyCode key) && GetKeyDown(key); }
        public static bool GetMouseButtonUp(int button) { return MouseKey(button, out KeyCode key) && GetKeyUp(key); }

        static bool MouseKey(int button, out KeyCode key)
        {
            key = KeyCode.Mouse0 + button;
            if (button >= 0 && button <= 6)
                return true;
            Debug.LogError("Invalid mouse button index " + button);
            return false;
        }

        public static float GetAxis(string axisName) { return AxisValue(axisName); }
        // The start program sets the value directly: there is no smoothing to leave out.
        public static float GetAxisRaw(string axisName) { return AxisValue(axisName); }

        static float AxisValue(string axisName)
        {
            if (axisName != null && axes.TryGetValue(axisName, out float value))
                return value;
            Debug.LogError("Input Axis " + axisName + " is not setup.");
            return 0f;
        }

        // ---- Host-facing (stand-in only): the start program's keyboard and mouse. ----

        /// <summary>Presses a key (or mouse button, Mouse0..Mouse6) from the next frame on: GetKeyDown is true on that frame.</summary>
        public static void HoldKey(KeyCode key) { Schedule(1, () => Press(key)); }

        /// <summary>Lets a key go on the next frame: GetKeyUp is true on that frame.</summary>
        public static void ReleaseKey(KeyCode key) { Schedule(1, () => Release(key)); }

        /// <summary>Down on the next frame, up on the frame after.</summary>
        public static void TapKey(KeyCode key)
        {
            Schedule(1, () => Press(key));
            Schedule(2, () => Release(key));
        }

        /// <summary>Sets an axis (Horizontal, Vertical, Mouse X, Mouse Y, Mouse ScrollWheel) from the next frame until set again.</summary>
        public static void SetAxis(string axisName, float value)
        {
            if (axisName == null || !axes.ContainsKey(axisName))
                throw new ArgumentException("Unknown axis '" + axisName + "' (Horizontal, Vertical, Mouse X, Mouse Y, Mouse ScrollWheel)");
            Schedule(1, () => axes[axisName] = value);
        }

        /// <summary>Moves the mouse on the next frame; pixels, origin at the bottom left as Input.mousePosition.</summary>
        public static void SetMousePosition(float x, float y) { Schedule(1, () => mouse = new Vector3(x, y, 0f)); }

        /// <summary>Mouse button down on the next frame, up on the frame after (0 left, 1 right, 2 middle).</summary>
        public static void Click(int button = 0)
        {
            if (button < 0 || button > 6)
                throw new ArgumentException("Mouse button must be 0 to 6");
            TapKey(KeyCode.Mouse0 + button);
        }

        /// <summary>The focused text field receives the text on the next frame; Return is pressed on the frame after (and let go on the one after that).</summary>
        public static void TypeText(string text)
        {
            Schedule(1, () => typedText += text);
            Schedule(2, () => Press(KeyCode.Return));
            Schedule(3, () => Release(KeyCode.Return));
        }

        static void Schedule(int framesAhead, Action change)
        {
            scheduled.Add(new KeyValuePair<int, Action>(Engine.FrameCount + framesAhead, change));
        }

        static void Press(KeyCode key)
        {
            if (!held.Add(key))
                return;
            down.Add(key);
            if (frameKey == KeyCode.None && key < KeyCode.Mouse0)
                frameKey = key;
        }

        static void Release(KeyCode key)
        {
            if (held.Remove(key))
                up.Add(key);
        }

        internal static void BeginFrame()
        {
            List<KeyValuePair<int, Action>> due = scheduled.FindAll(s => s.Key <= Engine.FrameCount);
            scheduled.RemoveAll(s => s.Key <= Engine.FrameCount);
            foreach (KeyValuePair<int, Action> s in due)
                s.Value();
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            typedText = null;
            frameKey = KeyCode.None;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    /// <summary>The stand-in's screen: a 1280 x 720 window.</summary>
    public static class Screen
    {
        static readonly int[,] sizes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        // A fresh array each call, smallest first, as Unity's.
        public static Resolution[] resolutions
        {
            get
            {
                Resolution[] list = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < list.Length; i++)
                    list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
                return list;
            }
        }
    }

    public static partial class Engine
    {
        static partial void InputBeginFrame() { Input.BeginFrame(); }
        static partial void InputEndFrame() { Input.EndFrame(); }
    }
}
