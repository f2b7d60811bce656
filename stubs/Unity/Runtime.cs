// Stand-in for UnityEngine (Unity engine core): Debug, Time, Input, KeyCode, Screen, SystemInfo, LayerMask, Physics.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string kind, string text) => Console.WriteLine("[" + kind + "] " + text);
        public static void LogError(object message) => Write("Error", message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => LogException(exception, null);
        /// <summary>
        /// With StandIn.Host.ThrowExceptions set, the exception is rethrown after logging; Unity
        /// only logs it.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            Write("Exception", exception?.GetType().FullName + ": " + exception?.Message);
            if (StandIn.Host.ThrowExceptions && exception != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    public static class Time
    {
        public static float time { get; set; }
        public static float unscaledTime { get; set; }
        public static float deltaTime { get; set; } = 0.02f;
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, P = 112, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F7 = 288, F8 = 289, RightShift = 303, LeftShift = 304, Mouse0 = 323, Mouse1 = 324
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => s_held.Contains(key) || s_down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Vulkan;
    }

    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        static LayerMask()
        {
            var t = new (int, string)[] { (0, "Default"), (1, "TransparentFX"), (2, "Ignore Raycast"), (4, "Water"), (5, "UI"), (8, "effect"), (9, "character"), (10, "piece"), (11, "terrain"), (12, "item"),
                (13, "ghost"), (14, "character_trigger"), (15, "static_solid"), (16, "Default_small"), (17, "piece_nonsolid"), (18, "character_net"), (19, "character_ghost"), (20, "hitbox"),
                (21, "character_noenv"), (22, "pathblocker"), (23, "viewblock"), (24, "WaterVolume"), (25, "LavaVolume"), (26, "smoke"), (27, "blocker"), (28, "vehicle"), (29, "weapon"), (31, "skybox") };
            foreach (var (i, n) in t) s_names[i] = n;
        }
        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames ?? new string[0]) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider collider => m_Collider;
    }

    public static class Physics
    {
        internal static Collider s_aim;
        internal static Vector3 s_normal = Vector3.up;

        /// <summary>
        /// Ignores direction and tests only the single collider in s_aim, hitting at its transform
        /// position; Unity casts the ray against all colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var c = s_aim;
            if (!c || !c.enabled || !c.gameObject.activeInHierarchy) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            var point = c.transform.position;
            float d = Vector3.Distance(origin, point);
            if (d > maxDistance) return false;
            hitInfo = new RaycastHit { m_Collider = c, point = point, normal = s_normal };
            return true;
        }
    }
}
