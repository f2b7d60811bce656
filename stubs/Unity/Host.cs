// Stand-in host control (not part of Unity): drives frames, input, raycast aim, IMGUI clicks/typing and exposes what was drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    public static class Host
    {
        static readonly List<KeyCode> s_pressed = new List<KeyCode>();

        public static bool ThrowExceptions { get; set; }

        public static int ScreenWidth { get => Screen.width; set => Screen.width = value; }

        public static void Frame(float seconds = 0.02f)
        {
            Time.deltaTime = seconds;
            Time.time += Time.deltaTime;
            Time.unscaledTime += seconds;
            Input.s_down.Clear();
            foreach (var k in s_pressed) Input.s_down.Add(k);
            var key = s_pressed.Count > 0 ? s_pressed[0] : KeyCode.None;
            s_pressed.Clear();
            try
            {
                Engine.RunStarts();
                Engine.Broadcast("Update");
                Engine.RunInvokes();
                Engine.Broadcast("LateUpdate");
                GuiPass.BeginPass();
                // Unity calls OnGUI several times a frame, with a Layout event before each other
                // event and one KeyDown per key pressed, but here OnGUI runs once per frame with
                // one event: a KeyDown for only the first key pressed, or else a Repaint; the
                // other pressed keys still count as down for this frame.
                Event.current = key != KeyCode.None ? new Event { type = EventType.KeyDown, keyCode = key } : new Event { type = EventType.Repaint };
                try { Engine.Broadcast("OnGUI"); GuiPass.RunWindows(); }
                finally { Event.current = null; GuiPass.EndPass(); }
            }
            finally { Input.s_down.Clear(); }
        }
        public static void Frames(int count, float seconds = 0.02f) { for (int i = 0; i < count; i++) Frame(seconds); }

        public static void Press(KeyCode key) => s_pressed.Add(key);
        public static void Hold(KeyCode key) => Input.s_held.Add(key);
        public static void Release(KeyCode key) => Input.s_held.Remove(key);
        public static void Aim(Collider collider) => Aim(collider, Vector3.up);
        /// <summary>Aims at the collider, whose surface hit faces along the normal.</summary>
        public static void Aim(Collider collider, Vector3 normal) => (Physics.s_aim, Physics.s_normal) = (collider, normal);
        public static void Click(string text, int nth = 0) => GuiPass.s_pendingClicks.Add(new GuiPass.ClickRequest { text = text, skip = Math.Max(0, nth) });
        public static void Type(string after, string text) => GuiPass.s_pendingTypes.Add(new GuiPass.TypeRequest { after = after ?? "", text = text });

        public static IReadOnlyList<string> Controls => GuiPass.s_controls;
        public static IReadOnlyList<string> Unmatched => GuiPass.s_unmatched;
        public static bool Shows(string fragment) => GuiPass.s_controls.Any(c => c.Contains(fragment));
        /// <summary>The font (and " wrapped" when toggles wrap) the first control showing the fragment was drawn with.</summary>
        public static string LookOf(string fragment) => GuiPass.s_looks[GuiPass.s_controls.FindIndex(c => c.Contains(fragment))];

        public static IReadOnlyList<Graphics.DrawCall> DrawCalls => Graphics.s_calls;
        public static void ClearDrawCalls() => Graphics.s_calls.Clear();

        public static GameObject[] Roots => Engine.Roots();
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int slash = path.IndexOf('/');
            string head = slash < 0 ? path : path.Substring(0, slash);
            foreach (var root in Engine.Roots().Where(r => r.name == head))
            {
                if (slash < 0) return root;
                var t = root.transform.Find(path.Substring(slash + 1));
                if (t) return t.gameObject;
            }
            return null;
        }
    }
}
