// Stand-in for UnityEngine (Unity immediate-mode GUI): GUI, GUILayout, GUIStyle, GUISkin, GUIContent, Event; controls are recorded for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16,
        MouseEnterWindow = 20, MouseLeaveWindow = 21
    }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public sealed class Event
    {
        public Event() { }
        public Event(Event other) { type = other.type; keyCode = other.keyCode; modifiers = other.modifiers; character = other.character; mousePosition = other.mousePosition; delta = other.delta; button = other.button; clickCount = other.clickCount; }
        public static Event current { get; set; }
        public EventType type { get; set; } = EventType.Layout;
        public EventType rawType => type;
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type >= EventType.MouseDown && type <= EventType.MouseDrag;
        public string commandName { get; set; } = "";
        public void Use() => type = EventType.Used;
        public static Event KeyboardEvent(string key) => new Event { type = EventType.KeyDown, keyCode = Enum.TryParse(key, true, out KeyCode k) ? k : KeyCode.None };
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText;
            alignment = other.alignment; clipping = other.clipping; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }
        public static implicit operator GUIStyle(string name) => GUI.skin.GetStyle(name);
        public static GUIStyle none => new GUIStyle();
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public Vector2 contentOffset { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public float lineHeight => (fontSize > 0 ? fontSize : 13) * 1.2f;
        public Vector2 CalcSize(GUIContent content) => new Vector2((content?.text?.Length ?? 0) * (fontSize > 0 ? fontSize : 13) * 0.55f + padding.horizontal, lineHeight + padding.vertical);
        public float CalcHeight(GUIContent content, float width) => CalcSize(content).y;
    }

    public sealed class GUISkin : ScriptableObject
    {
        readonly Dictionary<string, GUIStyle> m_custom = new Dictionary<string, GUIStyle>();
        public GUISkin() { m_objectName = "StandIn Skin"; }
        public Font font { get; set; } = new Font("Arial");
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUIStyle GetStyle(string styleName)
        {
            var s = FindStyle(styleName);
            if (s == null) { Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'"); s = new GUIStyle(); }
            return s;
        }
        public GUIStyle FindStyle(string styleName)
        {
            foreach (var s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalScrollbar, horizontalScrollbar, scrollView }.Concat(customStyles))
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; image = src.image; }
        public static GUIContent none => new GUIContent("");
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        public Texture image { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    internal static class GuiPass
    {
        internal sealed class ClickRequest { public string text; public int skip; public bool done; }
        internal sealed class TypeRequest { public string after, text; public bool armed, done; }
        internal static readonly List<string> s_controls = new List<string>();
        internal static readonly List<ClickRequest> s_clicks = new List<ClickRequest>(), s_pendingClicks = new List<ClickRequest>();
        internal static readonly List<TypeRequest> s_types = new List<TypeRequest>(), s_pendingTypes = new List<TypeRequest>();
        internal static readonly List<string> s_unmatched = new List<string>();
        internal static bool s_inPass;

        internal static void BeginPass()
        {
            s_controls.Clear(); s_unmatched.Clear();
            s_clicks.Clear(); s_clicks.AddRange(s_pendingClicks); s_pendingClicks.Clear();
            s_types.Clear(); s_types.AddRange(s_pendingTypes); s_pendingTypes.Clear();
            GUI.enabled = true; GUI.changed = false; GUI.matrix = Matrix4x4.identity; GUI.color = Color.white;
            s_inPass = true;
        }
        internal static void EndPass()
        {
            s_inPass = false;
            foreach (var c in s_clicks.Where(c => !c.done)) s_unmatched.Add("Click: " + c.text);
            foreach (var t in s_types.Where(t => !t.done)) s_unmatched.Add("Type after '" + t.after + "': " + t.text);
            s_clicks.Clear(); s_types.Clear();
            foreach (var u in s_unmatched) Console.WriteLine("[Host] request matched no control: " + u);
        }

        static string State(bool enabled) => enabled ? "" : " (disabled)";

        internal static void Record(string kind, string text, string extra = "")
        {
            bool enabled = GUI.enabled;
            s_controls.Add(kind + extra + State(enabled) + ": " + text);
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
                GUI.changed = true;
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
                    if (result != current) GUI.changed = true;
                }
                else s_unmatched.Add("Type after '" + t.after + "' hit a disabled text field");
                break;
            }
            s_controls.Add("TextField" + State(GUI.enabled) + ": " + result);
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
            s_controls.Add("Toolbar [" + selected + "]" + State(GUI.enabled) + ": " + string.Join(" | ", texts));
            foreach (var s in texts) Arm(s);
            return selected;
        }
        internal static float Slider(float value, float left, float right)
        {
            s_controls.Add("Slider" + State(GUI.enabled) + ": " + value.ToString("0.###", CultureInfo.InvariantCulture));
            return value;
        }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);
        static GUISkin s_skin;
        public static GUISkin skin { get => s_skin ?? (s_skin = new GUISkin()); set => s_skin = value; }
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";
        static string s_nextName = "", s_focused = "";
        public static void SetNextControlName(string name) => s_nextName = name ?? "";
        public static string GetNameOfFocusedControl() => s_focused;
        public static void FocusControl(string name) => s_focused = name ?? "";
        public static void FocusWindow(int windowID) { }
        public static void BringWindowToFront(int windowID) { }
        public static void UnfocusWindow() { }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GuiPass.Record("Window", text);
            func?.Invoke(id);
            return clientRect;
        }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => Window(id, clientRect, func, text);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) => Window(id, clientRect, func, content?.text);
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, text);
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }

        public static void Label(Rect position, string text) => GuiPass.Record("Label", text);
        public static void Label(Rect position, string text, GUIStyle style) => GuiPass.Record("Label", text);
        public static void Label(Rect position, GUIContent content) => GuiPass.Record("Label", content?.text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => GuiPass.Record("Label", content?.text);
        public static void Box(Rect position, string text) => GuiPass.Record("Box", text);
        public static void Box(Rect position, string text, GUIStyle style) => GuiPass.Record("Box", text);
        public static void Box(Rect position, GUIContent content) => GuiPass.Record("Box", content?.text);
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static bool Button(Rect position, string text) => GuiPass.Button("Button", text);
        public static bool Button(Rect position, string text, GUIStyle style) => GuiPass.Button("Button", text);
        public static bool Button(Rect position, GUIContent content) => GuiPass.Button("Button", content?.text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => GuiPass.Button("Button", content?.text);
        public static bool RepeatButton(Rect position, string text) => GuiPass.Button("Button", text);
        public static bool Toggle(Rect position, bool value, string text) => GuiPass.Toggle(value, text);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => GuiPass.Toggle(value, text);
        public static bool Toggle(Rect position, bool value, GUIContent content) => GuiPass.Toggle(value, content?.text);
        public static string TextField(Rect position, string text) => GuiPass.TextField(text, -1);
        public static string TextField(Rect position, string text, int maxLength) => GuiPass.TextField(text, maxLength);
        public static string TextField(Rect position, string text, GUIStyle style) => GuiPass.TextField(text, -1);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => GuiPass.TextField(text, maxLength);
        public static string TextArea(Rect position, string text) => GuiPass.TextField(text, -1);
        public static string TextArea(Rect position, string text, int maxLength) => GuiPass.TextField(text, maxLength);
        public static string PasswordField(Rect position, string password, char maskChar) => GuiPass.TextField(password, -1);
        public static int Toolbar(Rect position, int selected, string[] texts) => GuiPass.Toolbar(selected, texts);
        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style) => GuiPass.Toolbar(selected, texts);
        public static int Toolbar(Rect position, int selected, GUIContent[] contents) => GuiPass.Toolbar(selected, contents?.Select(c => c?.text).ToArray());
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => GuiPass.Toolbar(selected, texts);
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => GuiPass.Slider(value, leftValue, rightValue);
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) => GuiPass.Slider(value, leftValue, rightValue);
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) => GuiPass.Slider(value, topValue, bottomValue);
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, GUIStyle style) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }
        public static void EndScrollView(bool handleScrollWheel) { }
    }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption("MinWidth", minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption("MinHeight", minHeight);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption("MaxWidth", maxWidth);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption("MaxHeight", maxHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ExpandWidth", expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) => GuiPass.Record("Label", text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Record("Label", text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GuiPass.Record("Label", content?.text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Record("Label", content?.text);
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) => GuiPass.Record("Box", text);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Record("Box", text);
        public static bool Button(string text, params GUILayoutOption[] options) => GuiPass.Button("Button", text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Button("Button", text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GuiPass.Button("Button", content?.text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Button("Button", content?.text);
        public static bool RepeatButton(string text, params GUILayoutOption[] options) => GuiPass.Button("Button", text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GuiPass.Toggle(value, text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Toggle(value, text);
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => GuiPass.Toggle(value, content?.text);
        public static string TextField(string text, params GUILayoutOption[] options) => GuiPass.TextField(text, -1);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => GuiPass.TextField(text, maxLength);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.TextField(text, -1);
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) => GuiPass.TextField(text, maxLength);
        public static string TextArea(string text, params GUILayoutOption[] options) => GuiPass.TextField(text, -1);
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) => GuiPass.TextField(text, maxLength);
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => GuiPass.TextField(text, -1);
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) => GuiPass.TextField(password, -1);
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => GuiPass.Toolbar(selected, texts);
        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options) => GuiPass.Toolbar(selected, texts);
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => GuiPass.Toolbar(selected, texts);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => GuiPass.Slider(value, leftValue, rightValue);
        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) => GuiPass.Slider(value, topValue, bottomValue);
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text);
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text);
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static Vector2 GUIToScreenPoint(Vector2 p) => p;
        public static Vector2 ScreenToGUIPoint(Vector2 p) => p;
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot) => GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.identity, new Vector3(scale.x, scale.y, 1)) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
        public static string systemCopyBuffer { get; set; } = "";
    }
}
