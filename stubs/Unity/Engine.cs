// Stand-in for UnityEngine (Unity engine core): the hidden engine side - object registry, messages, activation, destruction, cloning, invokes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Engine
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static int s_deadGameObjects, s_deadBehaviours;

        internal static void Register(GameObject go) => s_gameObjects.Add(go);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            if (s_deadGameObjects > 64) { s_gameObjects.RemoveAll(g => g.m_destroyed); s_deadGameObjects = 0; }
            return s_gameObjects.Where(g => !g.m_destroyed).ToArray();
        }
        internal static MonoBehaviour[] AllBehaviours()
        {
            if (s_deadBehaviours > 64) { s_behaviours.RemoveAll(b => b.m_destroyed); s_deadBehaviours = 0; }
            return s_behaviours.Where(b => !b.m_destroyed).ToArray();
        }
        internal static GameObject[] Roots() => AllGameObjects().Where(g => g.m_transform.m_parent == null).ToArray();

        internal static T[] Find<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var g in AllGameObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (g is T tg) list.Add(tg);
                foreach (var c in g.m_components) if (!c.m_destroyed && c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        internal static void Attach(GameObject go, Transform tr)
        {
            tr.m_go = go;
            go.m_transform = tr;
            go.m_components.Insert(0, tr);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go) || type == null) return null;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent: cannot add " + type.FullName);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_transform is RectTransform)) return ToRectTransform(go);
                return type.IsInstanceOfType(go.m_transform) ? go.m_transform : null;
            }
            var c = Create(type, go);
            if (c is MonoBehaviour mb && go.activeInHierarchy)
            {
                mb.m_awoken = true;
                Send(mb, "Awake");
                if (!mb.m_destroyed && mb.m_behaviourEnabled && go.activeInHierarchy) Enable(mb);
            }
            return c;
        }

        static Component Create(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            return c;
        }

        static RectTransform ToRectTransform(GameObject go)
        {
            var old = go.m_transform;
            var rt = new RectTransform { m_go = go, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale, m_parent = old.m_parent };
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            foreach (var c in old.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
            go.m_components[go.m_components.IndexOf(old)] = rt;
            go.m_transform = rt;
            rt.localPosition = old.m_localPosition;
            old.m_destroyed = true;
            return rt;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, Inst, null, Type.EmptyTypes, null);
                s_methods[(type, name)] = m;
                return m;
            }
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return; }
            // An IEnumerator returned by a message such as Start is run to its end right here,
            // within the same call. Yielded wait objects are skipped, and only a yielded
            // IEnumerator runs as a nested step. Unity resumes a coroutine on later frames and
            // honours its wait objects.
            if (result is IEnumerator routine) RunCoroutine(routine);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_live || mb.m_destroyed) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, "Awake"); if (mb.m_destroyed || !mb.isActiveAndEnabled) return; }
            mb.m_live = true;
            Send(mb, "OnEnable");
            if (!mb.m_started && !mb.m_startQueued) { mb.m_startQueued = true; s_startQueue.Add(mb); }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_live) return;
            mb.m_live = false;
            Send(mb, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c.m_destroyed || !(c is MonoBehaviour mb)) continue;
                if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, "Awake"); }
                if (!mb.m_destroyed && mb.m_behaviourEnabled && go.activeInHierarchy) Enable(mb);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                if (!child.m_destroyed && child.m_go.m_activeSelf) Activate(child.m_go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (!c.m_destroyed && c is MonoBehaviour mb) Disable(mb);
            foreach (var child in go.m_transform.m_children.ToArray())
                if (!child.m_destroyed && child.m_go.m_activeSelf) Deactivate(child.m_go);
        }

        internal static void Destroy(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.m_destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) Deactivate(go);
            var tree = go.Descend(true).ToList();
            foreach (var g in tree)
                foreach (var c in g.m_components.ToArray())
                    if (!c.m_destroyed && c is MonoBehaviour mb && mb.m_awoken) Send(mb, "OnDestroy");
            if (go.m_destroyed) return;
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            foreach (var g in tree)
            {
                foreach (var c in g.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) { s_deadBehaviours++; CancelInvoke(mb, null); }
                }
                g.m_destroyed = true;
                s_deadGameObjects++;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
                CancelInvoke(mb, null);
                s_deadBehaviours++;
            }
            c.m_go?.m_components.Remove(c);
            c.m_destroyed = true;
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (Object.IsNull(parent)) parent = null;
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_go;
            if (srcRoot == null)
            {
                var copy = original.CloneAsset();
                copy.m_id = Object.NextId();
                copy.m_destroyed = false;
                copy.m_objectName = original.m_objectName + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(srcRoot, map, pairs);
            root.m_objectName = srcRoot.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            var rt = root.m_transform; var st = srcRoot.m_transform;
            if (parent != null) { rt.m_parent = parent; parent.m_children.Add(rt); }
            if (position.HasValue)
            {
                rt.rotation = rotation.Value;
                rt.position = position.Value;
            }
            else if (parent == null || worldStays)
            {
                var wp = st.position; var wr = st.rotation; var ws = st.lossyScale;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                rt.localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
                rt.rotation = wr;
                rt.position = wp;
            }
            if (root.activeInHierarchy) Activate(root);
            return map.TryGetValue(original, out var result) ? result : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var st = src.m_transform;
            var tr = st is RectTransform srt
                ? new RectTransform { m_anchorMin = srt.m_anchorMin, m_anchorMax = srt.m_anchorMax, m_pivot = srt.m_pivot, m_sizeDelta = srt.m_sizeDelta, m_anchoredPosition = srt.m_anchoredPosition }
                : new Transform();
            tr.m_localPosition = st.m_localPosition; tr.m_localRotation = st.m_localRotation; tr.m_localScale = st.m_localScale;
            var go = new GameObject(src.m_objectName, tr) { layer = src.layer, tag = src.tag };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go; map[st] = tr;
            foreach (var c in src.m_components)
            {
                if (c.m_destroyed || c is Transform) continue;
                var copy = Create(c.GetType(), go);
                if (c is Behaviour b) ((Behaviour)copy).m_behaviourEnabled = b.m_behaviourEnabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in st.m_children)
            {
                if (child.m_destroyed) continue;
                var cg = CloneTree(child.m_go, map, pairs);
                cg.m_transform.m_parent = tr;
                tr.m_children.Add(cg.m_transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] CopyableFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    list.AddRange(t.GetFields(Inst));
                return s_fields[type] = list.ToArray();
            }
        }

        /// <summary>
        /// Every instance field declared below MonoBehaviour is copied, private and unserialized
        /// fields included. Arrays are shared unless an element was remapped, and class values
        /// other than List&lt;T&gt; are shared by reference. Unity's Instantiate copies only
        /// serialized fields and deep-copies serializable classes and arrays.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in CopyableFields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (v != null && (v is UnityEventBase || IsRuntimeCollection(v)))
                {
                    var own = f.GetValue(dst);
                    if (own != null && own.GetType() == v.GetType()) continue;
                    // The clone's UnityEvent fields get none of the source's listeners: each keeps
                    // an event the clone already built, or gets a new empty one. Unity copies an
                    // event's persistent listeners to the clone.
                    if (v is UnityEventBase) { f.SetValue(dst, Activator.CreateInstance(v.GetType(), true)); continue; }
                }
                f.SetValue(dst, Remap(v, map, 0));
            }
        }

        static bool IsRuntimeCollection(object v)
        {
            var t = v.GetType();
            return v is IEnumerable && !(v is string) && !(v is Array) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                && (t.Namespace ?? "").StartsWith("System.Collections");
        }

        static readonly Dictionary<Type, bool> s_mayHoldRefs = new Dictionary<Type, bool>();
        static bool MayHoldObjects(Type t, int depth = 0)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer) return false;
            if (!t.IsValueType) return true;
            if (depth > 4) return false;
            lock (s_mayHoldRefs)
                if (s_mayHoldRefs.TryGetValue(t, out var b)) return b;
            bool r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => MayHoldObjects(f.FieldType, depth + 1));
            lock (s_mayHoldRefs) s_mayHoldRefs[t] = r;
            return r;
        }

        static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 6) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate) return v;
            if (v is Array arr && arr.Rank == 1)
            {
                var et = type.GetElementType();
                if (!MayHoldObjects(et)) return v;
                bool changed = false;
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) { var e = arr.GetValue(i); var r = Remap(e, map, depth + 1); if (!ReferenceEquals(e, r) && !(et.IsValueType && Equals(e, r))) changed = true; copy.SetValue(r, i); }
                return changed ? copy : v;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)v;
                var copy = (IList)Activator.CreateInstance(type);
                bool holds = MayHoldObjects(type.GetGenericArguments()[0]);
                foreach (var e in list) copy.Add(holds ? Remap(e, map, depth + 1) : e);
                return copy;
            }
            if (type.IsValueType && MayHoldObjects(type))
            {
                object boxed = v; bool changed = false;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var e = f.GetValue(boxed); var r = Remap(e, map, depth + 1);
                    if (!ReferenceEquals(e, r) && !(r is ValueType && Equals(e, r))) { f.SetValue(boxed, r); changed = true; }
                }
                return changed ? boxed : v;
            }
            return v;
        }


        sealed class ReferenceEqualityComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        // ---- Invoke / coroutines ----
        sealed class Invocation { public MonoBehaviour target; public string method; public float time, repeat; }
        static readonly List<Invocation> s_invokes = new List<Invocation>();

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat) =>
            s_invokes.Add(new Invocation { target = mb, method = method, time = Time.time + Math.Max(0f, delay), repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            s_invokes.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            s_invokes.Any(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));

        internal static void RunInvokes()
        {
            s_invokes.RemoveAll(i => i.target.m_destroyed);
            foreach (var inv in s_invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToArray())
            {
                if (!s_invokes.Contains(inv) || inv.target.m_destroyed) continue;
                if (!inv.target.m_go.activeInHierarchy) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat * Math.Max(1f, (float)Math.Ceiling((Time.time - inv.time) / inv.repeat)); else s_invokes.Remove(inv);
                var m = FindMethod(inv.target.GetType(), inv.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                try { m.Invoke(inv.target, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, inv.target); }
            }
        }

        internal static void RunCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            int guard = 0;
            while (stack.Count > 0)
            {
                // A coroutine still running after a million steps is dropped with an error in this
                // stub. Unity puts no such limit on a coroutine.
                if (++guard > 1000000) { Debug.LogError("Coroutine did not finish; abandoned."); return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); return; }
                if (!more) { stack.Pop(); continue; }
                if (top.Current is IEnumerator inner && !ReferenceEquals(inner, top)) stack.Push(inner);
            }
        }

        // ---- frame steps used by the host ----
        internal static void RunStarts()
        {
            while (s_startQueue.Count > 0)
            {
                var batch = s_startQueue.ToArray();
                s_startQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_startQueued = false;
                    if (mb.m_destroyed || mb.m_started || !mb.m_live) continue;
                    mb.m_started = true;
                    Send(mb, "Start");
                }
            }
        }

        internal static void Broadcast(string message)
        {
            foreach (var mb in AllBehaviours())
                if (!mb.m_destroyed && mb.m_live && mb.m_started) Send(mb, message);
        }
    }
}
