// Stand-in for Unity's UnityEvent family (runtime listeners; a cloned event points listeners on cloned objects at the clones).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() => listeners.Clear();
        internal void Add(Delegate d) => listeners.Add(d);
        internal void Remove(Delegate d) { int i = listeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) listeners.RemoveAt(i); }
        internal Delegate[] Snapshot() => listeners.ToArray();
        /// <summary>
        /// Runtime listeners are kept in the copy, and those whose target is a copied object are
        /// pointed at its clone. Unity's Instantiate copies only persistent listeners, so runtime
        /// ones are dropped.
        /// </summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.listeners = listeners.Select(d => d.Target is Object o && map.TryGetValue(o, out var c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d).ToList();
            return e;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
    }
}
