// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Event): nothing is drawn.
// A control answers a click only when the host arranged one with GUI.SimulateClick(label).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Controls share one queue of labels: each GUI.SimulateClick adds an entry, and the first
    /// later Button, Toggle, SelectionGrid or Toolbar call with that label removes it through
    /// TakeClick and acts on it. A click that no control takes stays queued for later calls. While
    /// GUI.enabled is false, controls take no clicks and the queue is left as it is.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        // No input events reach the GUI here; the current event is always a layout pass with the mouse at the origin.
        public static Event current { get; } = new Event();

        public EventType type = EventType.Layout;
        public EventType rawType { get { return type; } }
        public Vector2 mousePosition;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { text = string.Empty; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public string name = string.Empty;
        public int fontSize;
        public bool richText;

        // A style named by a string is looked up in the current skin, as the engine does.
        public static implicit operator GUIStyle(string str) { return GUI.skin.Find(str); }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };

        /// <summary>
        /// An unknown name gives a new style carrying that name here, unlike Unity, whose skin
        /// lookup logs a warning and returns its error style.
        /// </summary>
        internal GUIStyle Find(string styleName)
        {
            foreach (GUIStyle s in new[] { box, button, label, toggle })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return new GUIStyle { name = styleName };
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        private static GUISkin currentSkin;
        private static readonly List<string> pendingClicks = new List<string>();

        public static GUISkin skin
        {
            get { if (currentSkin == null) currentSkin = ScriptableObject.CreateInstance<GUISkin>(); return currentSkin; }
            set { currentSkin = value; }
        }

        public static bool enabled = true;

        // Arranges one click on the next control labelled 'label' (Button, Toggle, SelectionGrid or Toolbar cell).
        public static void SimulateClick(string label) { pendingClicks.Add(label); }

        internal static bool TakeClick(string label)
        {
            return enabled && label != null && pendingClicks.Remove(label);
        }

        public static void Label(Rect position, string text) { }
        public static void DragWindow(Rect position) { }

        public delegate void WindowFunction(int id);
    }

    public static class GUILayout
    {
        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) { }
            public HorizontalScope(GUIStyle style, params GUILayoutOption[] options) { }
            public void Dispose() { }
        }

        public class VerticalScope : IDisposable
        {
            public VerticalScope(params GUILayoutOption[] options) { }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { }
            public void Dispose() { }
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand ? 1f : 0f); }

        // The window's contents are laid out (and its controls answer clicks) at once; its rect is kept.
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { func(id); return screenRect; }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.TakeClick(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.TakeClick(text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.TakeClick(text) ? !value : value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.TakeClick(text) ? !value : value; }
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.TakeClick(content.text) ? !value : value; }

        // No dragging happens, so a slider keeps its value (clamped to its range).
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++) if (GUI.TakeClick(texts[i])) return i;
            return selected;
        }

        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            for (int i = 0; i < contents.Length; i++) if (GUI.TakeClick(contents[i].text)) return i;
            return selected;
        }

        public static int Toolbar(int selected, GUIContent[] contents, params GUILayoutOption[] options)
        {
            for (int i = 0; i < contents.Length; i++) if (GUI.TakeClick(contents[i].text)) return i;
            return selected;
        }
    }
}
