// Stand-in for UnityEngine (Unity immediate-mode GUI): GUI, GUILayout, GUIStyle, GUISkin, GUIContent, Event; controls are recorded for the host.
// A window's function runs after every OnGUI of the pass, with the GUI.enabled it was opened under.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }

    public sealed class Event
    {
        public Event() { }
        public static Event current { get; set; }
        public EventType type { get; set; } = EventType.Layout;
        public KeyCode keyCode { get; set; }
        public void Use() => type = EventType.Used;
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public static GUIStyle none => new GUIStyle();
        public bool wordWrap { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUISkin() { m_objectName = "StandIn Skin"; }
        public Font font { get; set; } = new Font("Arial");
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
        public string text { get; set; } = "";
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    internal static class GuiPass
    {
        internal sealed class ClickRequest { public string text; public int skip; public bool done; }
        internal sealed class TypeRequest { public string after, text; public bool armed, done; }
        internal static readonly List<string> s_controls = new List<string>();
        internal static readonly List<ClickRequest> s_clicks = new List<ClickRequest>(), s_pendingClicks = new List<ClickRequest>();
        internal static readonly List<TypeRequest> s_types = new List<TypeRequest>(), s_pendingTypes = new List<TypeRequest>();
        internal static readonly List<string> s_unmatched = new List<string>();
        /// <summary>Per control: the skin's font and whether its toggles wrap, as drawn.</summary>
        internal static readonly List<string> s_looks = new List<string>();
        internal static readonly List<(GUI.WindowFunction func, int id, bool enabled)> s_windows = new List<(GUI.WindowFunction, int, bool)>();

        internal static void BeginPass()
        {
            s_controls.Clear(); s_looks.Clear(); s_unmatched.Clear(); s_windows.Clear();
            s_clicks.Clear(); s_clicks.AddRange(s_pendingClicks); s_pendingClicks.Clear();
            s_types.Clear(); s_types.AddRange(s_pendingTypes); s_pendingTypes.Clear();
            GUI.enabled = true; GUI.matrix = Matrix4x4.identity;
        }
        internal static void RunWindows()
        {
            foreach (var (func, id, enabled) in s_windows.ToList()) { GUI.enabled = enabled; func?.Invoke(id); }
        }
        internal static void EndPass()
        {
            foreach (var c in s_clicks.Where(c => !c.done)) s_unmatched.Add("Click: " + c.text);
            foreach (var t in s_types.Where(t => !t.done)) s_unmatched.Add("Type after '" + t.after + "': " + t.text);
            s_clicks.Clear(); s_types.Clear();
            foreach (var u in s_unmatched) Console.WriteLine("[Host] request matched no control: " + u);
        }

        static string State(bool enabled) => enabled ? "" : " (disabled)";
        static void Add(string control)
        {
            s_controls.Add(control);
            s_looks.Add(GUI.skin.font?.name + (GUI.skin.toggle.wordWrap ? " wrapped" : ""));
        }

        internal static void Record(string kind, string text, string extra = "")
        {
            bool enabled = GUI.enabled;
            Add(kind + extra + State(enabled) + ": " + text);
            Arm(text);
        }
        static void Arm(string shown)
        {
            if (shown == null) return;
            foreach (var t in s_types) if (!t.done && !t.armed && shown.Contains(t.after)) t.armed = true;
        }

        internal static bool TakeClick(string text)
        {
            if (!GUI.enabled || text == null) return false;
            foreach (var c in s_clicks)
            {
                if (c.done || c.text != text) continue;
                if (c.skip > 0) { c.skip--; continue; }
                c.done = true;
                return true;
            }
            return false;
        }

        internal static string TextField(string current, int maxLength)
        {
            current = current ?? "";
            string result = current;
            foreach (var t in s_types)
            {
                if (t.done || !(t.armed || current == t.after)) continue;
                t.done = true;
                if (GUI.enabled)
                {
                    result = t.text ?? "";
                    if (maxLength >= 0 && result.Length > maxLength) result = result.Substring(0, maxLength);
                }
                else s_unmatched.Add("Type after '" + t.after + "' hit a disabled text field");
                break;
            }
            Add("TextField" + State(GUI.enabled) + ": " + result);
            Arm(result);
            return result;
        }

        internal static bool Button(string kind, string text) { bool clicked = TakeClick(text); Record(kind, text); return clicked; }
        internal static bool Toggle(bool value, string text)
        {
            if (TakeClick(text)) value = !value;
            Record("Toggle", text, value ? " [x]" : " [ ]");
            return value;
        }
        internal static int Toolbar(int selected, string[] texts)
        {
            texts = texts ?? new string[0];
            for (int i = 0; i < texts.Length; i++) if (TakeClick(texts[i])) { selected = i; break; }
            Add("Toolbar [" + selected + "]" + State(GUI.enabled) + ": " + string.Join(" | ", texts));
            foreach (var s in texts) Arm(s);
            return selected;
        }
        internal static float Slider(float value, float left, float right)
        {
            Add("Slider" + State(GUI.enabled) + ": " + value.ToString("0.###", CultureInfo.InvariantCulture));
            return value;
        }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);
        static GUISkin s_skin;
        public static GUISkin skin { get => s_skin ?? (s_skin = new GUISkin()); set => s_skin = value; }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// In Unity this moves keyboard focus to the named control; here it does nothing.
        /// </summary>
        public static void FocusControl(string name) { }

        /// <summary>
        /// Unity returns the rect as moved by dragging through DragWindow; here both leave it
        /// alone, so clientRect comes back unchanged.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GuiPass.Record("Window", text);
            GuiPass.s_windows.Add((func, id, enabled));
            return clientRect;
        }
        public static void DragWindow(Rect position) { }

        public static void Label(Rect position, string text) => GuiPass.Record("Label", text);
        /// <summary>
        /// The style is ignored here; in Unity it sets how the label looks.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => GuiPass.Record("Label", text);
        public static void Label(Rect position, GUIContent content) => GuiPass.Record("Label", content?.text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => GuiPass.Record("Label", content?.text);
        public static bool Button(Rect position, string text) => GuiPass.Button("Button", text);
        /// <summary>
        /// Unity edits keystrokes into the text; here the text changes only when a Host.Type
        /// request matches, and then it is replaced whole.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength) => GuiPass.TextField(text, maxLength);
        public static int Toolbar(Rect position, int selected, string[] texts) => GuiPass.Toolbar(selected, texts);
        /// <summary>
        /// The bounds are ignored and the value comes back as passed, where Unity would let a drag
        /// move it between them.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => GuiPass.Slider(value, leftValue, rightValue);
    }

    public class GUILayout
    {
        /// <summary>
        /// These options carry no size here; in Unity they fix or bound the control's width or
        /// height.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options) => GuiPass.Record("Label", text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Record("Label", text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GuiPass.Record("Label", content?.text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Record("Label", content?.text);
        /// <summary>
        /// Unity draws the image; here nothing is drawn or recorded, so it never appears in
        /// Host.Controls.
        /// </summary>
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => GuiPass.Button("Button", text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GuiPass.Toggle(value, text);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => GuiPass.TextField(text, maxLength);
        /// <summary>
        /// Space and the horizontal and area groups do nothing; no layout is computed.
        /// </summary>
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        /// <summary>
        /// The position comes back unchanged, as there is no scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
