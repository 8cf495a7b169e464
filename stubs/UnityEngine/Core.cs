// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines and small services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, pendingDestroy;
        string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }
        internal static bool Null(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = Null(a), bn = Null(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && Null(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            // Destroying a Transform returns here without a message, while Unity logs an error and
            // refuses the call.
            if (Null(obj) || obj.pendingDestroy || obj is Transform) return;
            obj.pendingDestroy = true;
            EngineLoop.pending.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!Null(obj) && !(obj is Transform)) EngineLoop.DestroyNow(obj); }
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.go = this;
            comps.Add(t);
            EngineLoop.roots.Add(t);
            foreach (var c in components) if (c != typeof(Transform) && c != typeof(RectTransform)) AddComponent(c);
        }
        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy { get { for (var t = transform; t != null; t = t._parent) if (!t.go.selfActive) return false; return true; } }
        public void SetActive(bool value)
        {
            if (value == selfActive) return;
            bool was = activeInHierarchy;
            selfActive = value;
            EngineLoop.ActiveChanged(this, was);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform as RectTransform ?? transform.ToRect();
            if (type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            EngineLoop.Added(c);
            return c;
        }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t && !c.destroyed) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.comps) if (c is T t && !c.destroyed) list.Add(t);
            foreach (var ch in g.transform.children) Collect(ch.go, includeInactive, list);
        }
        public static GameObject Find(string name)
        {
            foreach (var r in EngineLoop.roots) { var g = FindActive(r, name); if (g != null) return g; }
            return null;
        }
        static GameObject FindActive(Transform t, string name)
        {
            if (!t.go.selfActive) return null;
            if (t.go.name == name) return t.go;
            foreach (var c in t.children) { var g = FindActive(c, name); if (g != null) return g; }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true, awoken, started, live;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (go == null || !awoken || !go.activeInHierarchy) return;
                if (value && !live) { live = true; EngineLoop.Send(this, "OnEnable"); }
                else if (!value && live) { live = false; EngineLoop.Send(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => _enabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, root = routine };
            c.stack.Push(routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in EngineLoop.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal double waitUntil;
        internal Coroutine waitFor;
        internal int steppedFrame = -1;

        // Runs the routine until it yields something that is not yet over; a nested IEnumerator runs to its end first.
        internal void Step()
        {
            steppedFrame = Time.frameCount;
            while (!done)
            {
                if (waitFor != null) { if (!waitFor.done) return; waitFor = null; }
                if (waitUntil > Time.now) return;
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { done = true; Debug.LogError(e); return; }
                if (done) return;
                if (!more) { stack.Pop(); if (stack.Count == 0) done = true; continue; }
                var cur = top.Current;
                if (cur is WaitForSeconds w) { waitUntil = Time.now + w.seconds; return; }
                if (cur is IEnumerator e2) { stack.Push(e2); continue; }
                if (cur is Coroutine c) { waitFor = c; continue; }
                return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class Debug
    {
        /// <summary>
        /// All three log methods write plain lines to standard error, whereas Unity sends them to
        /// its Console window and player log with a stack trace.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public class TextAsset : Object
    {
        internal byte[] data;
        public byte[] bytes => data;
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    public static class Resources
    {
        // Resources.Load<TextAsset>(p) reads Resources/p.txt (or .bytes, .json) beside the program.
        public static T Load<T>(string path) where T : Object
        {
            // Any type other than TextAsset gives null here, while Unity's Resources.Load also
            // loads textures, prefabs and other assets.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            // Only these three extensions are tried, in this order, so a file that Unity would
            // import as a TextAsset under another extension is not found.
            foreach (var ext in new[] { ".txt", ".bytes", ".json" })
            {
                var f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path + ext);
                if (File.Exists(f)) return (T)(Object)new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(f) };
            }
            return null;
        }
    }

    public static class Time
    {
        internal static double now, fixedNow;
        public static float deltaTime { get; internal set; }
        public static float time => (float)now;
        public static float fixedTime => (float)fixedNow;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here and default to 1280 by 720, while in Unity they are
        /// read-only and report the actual window size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<int> mheld = new HashSet<int>(), mdown = new HashSet<int>(), mup = new HashSet<int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => mheld.Contains(button);
        public static bool GetMouseButtonDown(int button) => mdown.Contains(button);
        public static bool GetMouseButtonUp(int button) => mup.Contains(button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        // Host side: the start sets the state that the next frame reads.
        public static void SetKey(KeyCode key, bool isDown) { if (isDown ? held.Add(key) : held.Remove(key)) (isDown ? down : up).Add(key); }
        public static void SetMouseButton(int button, bool isDown) { if (isDown ? mheld.Add(button) : mheld.Remove(button)) (isDown ? mdown : mup).Add(button); }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void EndFrame() { down.Clear(); up.Clear(); mdown.Clear(); mup.Clear(); }
        internal static void Reset() { EndFrame(); held.Clear(); mheld.Clear(); axes.Clear(); mousePosition = Vector3.zero; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// This stub has no members, unlike Unity's SceneManager, which loads, unloads and queries
    /// scenes.
    /// </summary>
    public static class SceneManager { }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// The constructor drops the old name, whereas Unity's attribute keeps it in its oldName
    /// property for the serializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
