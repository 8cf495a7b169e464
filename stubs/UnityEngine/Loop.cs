// Stand-in for Unity's player loop (host API, not Unity API): frames, messages, deferred destroys, and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Every live GameObject, active or not, depth-first in hierarchy order (later = drawn on top).
        public static IEnumerable<GameObject> AllObjects { get { var list = new List<GameObject>(); foreach (var r in roots.ToList()) Walk(r, list); return list; } }
        static void Walk(Transform t, List<GameObject> list) { list.Add(t.go); foreach (var c in t.children) Walk(c, list); }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.now += deltaTime;
            Time.fixedNow += deltaTime;
            Time.frameCount++;
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.isActiveAndEnabled) { b.started = true; again = true; Send(b, "Start"); }
            }
            foreach (var b in behaviours.ToArray()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            // FixedUpdate runs exactly once per frame, after Update and on the same deltaTime.
            // Unity runs it before Update on a fixed timestep, zero or several times per frame.
            foreach (var b in behaviours.ToArray()) if (b.started && b.isActiveAndEnabled) Send(b, "FixedUpdate");
            foreach (var c in coroutines.ToArray())
            {
                if (Object.Null(c.owner)) c.done = true;
                if (!c.done && c.steppedFrame != Time.frameCount) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            // Unity sends LateUpdate after coroutines resume, but this loop goes straight on to
            // layout without sending it.
            foreach (var b in behaviours.ToArray())
                if (b is UI.ContentSizeFitter f && f.isActiveAndEnabled) { f.SetLayoutHorizontal(); f.SetLayoutVertical(); }
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled && b.go.GetComponent<Camera>() is Camera cam && cam.isActiveAndEnabled) Send(b, "OnPostRender");
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                DestroyNow(o);
            }
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var g in AllObjects) { foreach (var c in g.comps) c.destroyed = true; g.destroyed = true; }
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); pending.Clear();
            Time.now = Time.fixedNow = 0; Time.deltaTime = 0; Time.frameCount = 0;
            Input.Reset();
            Screen.width = 1280; Screen.height = 720;
            EventSystem.current = null;
        }

        internal static void Send(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void Added(Component c)
        {
            if (!(c is Behaviour b)) return;
            behaviours.Add(b);
            if (c.go.activeInHierarchy) Activate(b);
        }
        static void Activate(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b._enabled && !b.live && !b.destroyed && b.go.activeInHierarchy) { b.live = true; Send(b, "OnEnable"); }
        }
        static void Deactivate(Behaviour b)
        {
            if (b.live) { b.live = false; Send(b, "OnDisable"); }
            if (b is MonoBehaviour m) m.StopAllCoroutines();
        }

        // Runs Awake/OnEnable or OnDisable through the part of the hierarchy whose activeInHierarchy changed.
        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (now != was) Propagate(g, now);
        }
        static void Propagate(GameObject g, bool now)
        {
            foreach (var c in g.comps.ToArray()) if (c is Behaviour b && !b.destroyed) { if (now) Activate(b); else Deactivate(b); }
            foreach (var ch in g.transform.children.ToArray()) if (ch.go.selfActive) Propagate(ch.go, now);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Propagate(g, false);
                g.transform.Siblings.RemoveAll(t => ReferenceEquals(t, g.transform));
                Kill(g);
            }
            else if (o is Component c)
            {
                if (c is Behaviour b) { Deactivate(b); if (b.awoken) Send(b, "OnDestroy"); }
                c.go.comps.RemoveAll(x => ReferenceEquals(x, c));
                Drop(c);
            }
            else o.destroyed = true;
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) if (c is Behaviour b && b.awoken && !b.destroyed) Send(b, "OnDestroy");
            foreach (var c in g.comps) Drop(c);
            foreach (var ch in g.transform.children.ToArray()) Kill(ch.go);
            g.destroyed = true;
        }
        static void Drop(Component c)
        {
            c.destroyed = true;
            if (c is Behaviour b) behaviours.RemoveAll(x => ReferenceEquals(x, b));
            if (c is MonoBehaviour m) foreach (var co in coroutines) if (ReferenceEquals(co.owner, m)) co.done = true;
        }
    }

    // Instantiate: copies a hierarchy with its components and their serialized fields, pointing references into the clone.
    static class Cloner
    {
        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is Component || original is GameObject)
            {
                var srcGo = original is Component oc ? oc.go : (GameObject)original;
                var map = new Dictionary<Object, Object>(new RefEq());
                var pairs = new List<(GameObject, GameObject)>();
                var copy = CopyTree(srcGo, map, pairs);
                copy.name = srcGo.name + "(Clone)";
                var t = copy.transform;
                var st = srcGo.transform;
                if (parent != null)
                {
                    EngineLoop.roots.RemoveAll(x => ReferenceEquals(x, t));
                    t._parent = parent;
                    parent.children.Add(t);
                    if (t is RectTransform rt) rt.sized = true;
                }
                if (worldPositionStays)
                {
                    var ps = parent != null ? parent.lossyScale : Vector3.one;
                    var ws = st.lossyScale;
                    t._ls = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
                    t.rotation = st.rotation;
                    t.position = st.position;
                }
                foreach (var (s, c) in pairs)
                    for (int i = 0; i < s.comps.Count; i++) CopyFields(s.comps[i], c.comps[i], map);
                foreach (var (s, c) in pairs) foreach (var comp in c.comps) if (comp is Behaviour b) EngineLoop.behaviours.Add(b);
                if (copy.activeInHierarchy) EngineLoop.ActiveChanged(copy, false);
                return map[original];
            }
            // This is a shallow copy, so reference-type fields such as lists and dictionaries stay
            // shared with the original. Unity's Instantiate gives a copied asset its own data.
            var o = (Object)MemberwiseCloneOf(original);
            o.name = original.name + "(Clone)";
            o.destroyed = o.pendingDestroy = false;
            return o;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (pairs.Count > 0) EngineLoop.roots.RemoveAll(x => ReferenceEquals(x, g.transform));
            g.selfActive = src.selfActive;
            map[src] = g;
            map[src.transform] = g.transform;
            var st = src.transform; var t = g.transform;
            t._lp = st._lp; t._lr = st._lr; t._ls = st._ls;
            if (st is RectTransform sr && t is RectTransform r)
            { r._amin = sr._amin; r._amax = sr._amax; r._ap = sr._ap; r._sd = sr._sd; r._pivot = sr._pivot; r.sized = sr.sized; }
            for (int i = 1; i < src.comps.Count; i++)
            {
                var sc = src.comps[i];
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.go = g;
                if (sc is Behaviour sb) ((Behaviour)c)._enabled = sb._enabled;
                g.comps.Add(c);
                map[sc] = c;
            }
            pairs.Add((src, g));
            foreach (var ch in st.children)
            {
                var cg = CopyTree(ch.go, map, pairs);
                cg.transform._parent = t;
                t.children.Add(cg.transform);
            }
            return g;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            bool engine = src.GetType().Assembly == typeof(Object).Assembly;
            for (var t = src.GetType(); !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine || Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            var t = f.FieldType;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return !t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field of a serializable class stays null in the copy. Unity's serializer
                // fills such a field with a new instance, so a Unity clone never holds null there.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneFor(map);
                case Delegate d: return null;
                case string s: return s;
                case Array a:
                    {
                        var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                        return r;
                    }
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(type);
                foreach (var x in (IList)v) r.Add(CopyValue(x, map, depth + 1));
                return r;
            }
            if (!type.IsValueType && type.IsSerializable && depth < 7 && type.GetConstructor(Type.EmptyTypes) != null && !(v is IEnumerable))
            {
                var r = Activator.CreateInstance(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(r, CopyValue(f.GetValue(v), map, depth + 1));
                return r;
            }
            return v;
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCloneOf(object o) => memberwise.Invoke(o, null);

        sealed class RefEq : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }
}
