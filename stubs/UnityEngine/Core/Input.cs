// Stand-in for UnityEngine.Input (legacy input manager): the host or a test sets the state through the Set* methods;
// Down/Up are derived per frame by Engine.Step. Axes return the value set (no smoothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), prevHeld = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), prevButtons = new HashSet<string>(), buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joystickNames = new string[0];

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static string inputString { get; private set; } = "";
        /// <summary>
        /// Always 0 in this stub, which has no touch input; Unity counts the current touches on
        /// touch devices.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }

        // ---- host / test setters ----
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) held.Add(key); else held.Remove(key); }
        public static void SetButton(string buttonName, bool pressed) { if (pressed) buttons.Add(buttonName); else buttons.Remove(buttonName); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetMouseScrollDelta(Vector2 delta) { mouseScrollDelta = delta; }
        public static void SetInputString(string text) { inputString = text ?? ""; }
        public static void SetJoystickNames(params string[] names) { joystickNames = names ?? new string[0]; }

        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in held) if (!prevHeld.Contains(k)) down.Add(k);
            foreach (var k in prevHeld) if (!held.Contains(k)) up.Add(k);
            prevHeld.Clear(); prevHeld.UnionWith(held);
            buttonsDown.Clear(); buttonsUp.Clear();
            foreach (var b in buttons) if (!prevButtons.Contains(b)) buttonsDown.Add(b);
            foreach (var b in prevButtons) if (!buttons.Contains(b)) buttonsUp.Add(b);
            prevButtons.Clear(); prevButtons.UnionWith(buttons);
        }
        internal static void Reset()
        {
            held.Clear(); prevHeld.Clear(); down.Clear(); up.Clear();
            buttons.Clear(); prevButtons.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
            axes.Clear(); joystickNames = new string[0];
            mousePosition = default; mouseScrollDelta = default; inputString = "";
        }

        // ---- queries ----
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return held.Contains(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return down.Contains(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return up.Contains(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        /// <summary>
        /// A button name never set reads as not pressed here, while Unity throws for a button that
        /// is not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
        /// <summary>
        /// An axis never set through SetAxis gives 0 here, while Unity throws for an axis that is
        /// not set up in its input settings; GetAxisRaw below does the same.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }
        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

        static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
        {
            { "space", KeyCode.Space }, { "return", KeyCode.Return }, { "enter", KeyCode.KeypadEnter }, { "escape", KeyCode.Escape },
            { "backspace", KeyCode.Backspace }, { "tab", KeyCode.Tab }, { "delete", KeyCode.Delete }, { "insert", KeyCode.Insert },
            { "home", KeyCode.Home }, { "end", KeyCode.End }, { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown },
            { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
            { "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl },
            { "right ctrl", KeyCode.RightControl }, { "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt },
            { "[", KeyCode.LeftBracket }, { "]", KeyCode.RightBracket }, { "`", KeyCode.BackQuote }, { "-", KeyCode.Minus },
            { "=", KeyCode.Equals }, { ";", KeyCode.Semicolon }, { "'", KeyCode.Quote }, { ",", KeyCode.Comma }, { ".", KeyCode.Period },
            { "/", KeyCode.Slash }, { "\\", KeyCode.Backslash },
        };
        static KeyCode KeyFromName(string name)
        {
            var n = (name ?? "").ToLowerInvariant();
            if (names.TryGetValue(n, out var k)) return k;
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.StartsWith("[") && n.EndsWith("]") && n.Length == 3 && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            if (n.StartsWith("f") && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out int m) && m >= 0 && m <= 6) return KeyCode.Mouse0 + m;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
