// Stand-in for Unity's Transform, RectTransform and RectTransformUtility (one screen-space canvas at scale 1, y up).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Enumerates a copy of the child list, so children reparented or destroyed during a loop are
    /// still visited; Unity's enumerator reads the live children by index and can skip them.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 _lp, _ls = Vector3.one;
        internal Quaternion _lr = Quaternion.identity;

        internal List<Transform> Siblings => _parent != null ? _parent.children : EngineLoop.roots;
        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p) => SetParent(p, true);
        public virtual void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            Siblings.Remove(this);
            _parent = p;
            Siblings.Add(this);
            if (this is RectTransform rt && p != null) rt.sized = true;
            if (worldPositionStays)
            {
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                _ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                position = wp;
            }
            EngineLoop.ActiveChanged(go, was);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index) { var s = Siblings; s.Remove(this); s.Insert(Mathf.Clamp(index, 0, s.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { t = t.children.FirstOrDefault(c => c.go.name == part); if (t == null) return null; }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal virtual Vector3 GetLocal() => _lp;
        internal virtual void SetLocal(Vector3 v) => _lp = v;
        public Vector3 localPosition { get { return GetLocal(); } set { SetLocal(value); } }
        public Vector3 position
        {
            get { return _parent != null ? _parent.TransformPoint(GetLocal()) : GetLocal(); }
            set { SetLocal(_parent != null ? _parent.InverseTransformPoint(value) : value); }
        }
        public Quaternion localRotation { get { return _lr; } set { _lr = value; } }
        public Quaternion rotation
        {
            get { return _parent != null ? _parent.rotation * _lr : _lr; }
            set { _lr = _parent != null ? Quaternion.Inverse(_parent.rotation) * value : value; }
        }
        public Vector3 localEulerAngles { get { return _lr.eulerAngles; } set { _lr = Quaternion.Euler(value); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localScale { get { return _ls; } set { _ls = value; } }
        public Vector3 lossyScale => _parent != null ? Vector3.Scale(_parent.lossyScale, _ls) : _ls;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = _lr * Vector3.Scale(_ls, p) + GetLocal();
            return _parent != null ? _parent.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(_lr) * ((_parent != null ? _parent.InverseTransformPoint(p) : p) - GetLocal());
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }
        public void Translate(Vector3 translation) => position += TransformDirection(translation);
        public void Rotate(Vector3 eulers) => _lr = _lr * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => _lr = _lr * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        // AddComponent<RectTransform> on an object with a plain Transform replaces it in place.
        internal RectTransform ToRect()
        {
            var rt = new RectTransform { go = go, _parent = _parent, _lr = _lr, _ls = _ls };
            rt._lp.z = _lp.z;
            var s = Siblings; s[s.IndexOf(this)] = rt;
            foreach (var c in children) { c._parent = rt; rt.children.Add(c); }
            go.comps[0] = rt;
            if (_parent != null) rt.sized = true;
            rt.localPosition = _lp;
            destroyed = true;
            return rt;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        internal Vector2 _amin = new Vector2(0.5f, 0.5f), _amax = new Vector2(0.5f, 0.5f), _ap, _sd = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);
        // A root that was never given a size covers the screen, like a canvas.
        internal bool sized;
        bool Canvas => _parent == null && !sized;
        void Touch() { if (Canvas) { _amin = Vector2.zero; _amax = Vector2.one; _sd = Vector2.zero; } sized = true; }

        public Vector2 anchorMin { get { return Canvas ? Vector2.zero : _amin; } set { Touch(); _amin = value; } }
        public Vector2 anchorMax { get { return Canvas ? Vector2.one : _amax; } set { Touch(); _amax = value; } }
        public Vector2 sizeDelta { get { return Canvas ? Vector2.zero : _sd; } set { Touch(); _sd = value; } }
        public Vector2 anchoredPosition { get { return _ap; } set { _ap = value; } }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }
        public Vector2 offsetMin
        {
            get { return _ap - Vector2.Scale(sizeDelta, _pivot); }
            set { var o = value - offsetMin; sizeDelta = sizeDelta - o; _ap += Vector2.Scale(o, Vector2.one - _pivot); }
        }
        public Vector2 offsetMax
        {
            get { return _ap + Vector2.Scale(sizeDelta, Vector2.one - _pivot); }
            set { var o = value - offsetMax; sizeDelta = sizeDelta + o; _ap += Vector2.Scale(o, _pivot); }
        }

        Rect ParentRect => _parent is RectTransform p ? p.rect : _parent == null ? new Rect(0, 0, Screen.width, Screen.height) : new Rect(0, 0, 0, 0);
        public Rect rect
        {
            get
            {
                var s = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-_pivot.x * s.x, -_pivot.y * s.y, s.x, s.y);
            }
        }
        Vector2 AnchorRef { get { var p = ParentRect; var a0 = anchorMin; return p.min + Vector2.Scale(p.size, a0 + Vector2.Scale(anchorMax - a0, _pivot)); } }
        internal override Vector3 GetLocal() { var r = AnchorRef + _ap; return new Vector3(r.x, r.y, _lp.z); }
        internal override void SetLocal(Vector3 v) { _ap = (Vector2)v - AnchorRef; _lp.z = v.z; }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = sizeDelta;
            sd[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            var a = anchorMin; a[axis] = end ? 1 : 0; anchorMin = a;
            a = anchorMax; a[axis] = end ? 1 : 0; anchorMax = a;
            var sd = sizeDelta; sd[axis] = size; sizeDelta = sd;
            var ap = _ap; ap[axis] = end ? -inset - size * (1 - _pivot[axis]) : inset + size * _pivot[axis]; _ap = ap;
        }
    }

    public static class RectTransformUtility
    {
        static Ray ScreenRay(Camera cam, Vector2 p) => cam != null ? cam.ScreenPointToRay(p) : new Ray(new Vector3(p.x, p.y, -100f), Vector3.forward);
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var ray = ScreenRay(cam, screenPoint);
            var n = rect.rotation * Vector3.back;
            float d = Vector3.Dot(ray.direction, n);
            worldPoint = Vector3.zero;
            if (Mathf.Abs(d) < 1e-6f) return false;
            worldPoint = ray.GetPoint(Vector3.Dot(rect.position - ray.origin, n) / d);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var w)) return false;
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var l) && rect.rect.Contains(l);
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rts = child.GetComponentsInChildren<RectTransform>(false);
            if (rts.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var c = new Vector3[4];
            foreach (var rt in rts)
            {
                rt.GetWorldCorners(c);
                foreach (var w in c) { var p = root.InverseTransformPoint(w); min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
            return Bounds.FromMinMax(min, max);
        }
    }
}
