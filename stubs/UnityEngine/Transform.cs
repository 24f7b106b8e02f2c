// Stand-in for Unity's Transform/RectTransform: the scene graph. Missing children are created on
// FindChild/Find (the scene is not written) and stretch over their parent. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Transform and RectTransform as a parent/child tree whose world values are
    /// composed up the parent chain. Reparenting moves roots in and out of Engine.roots, marks
    /// layout groups dirty and fires activation changes, and a RectTransform derives its rect and
    /// position from its anchors and its parent's rect.
    /// </summary>
    public enum DrivenTransformProperties { None = 0, AnchoredPosition = 6, SizeDelta = 0x3000, Anchors = 0xF00, All = -1 }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rt, DrivenTransformProperties props) { }
        public void Clear() { }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        /// <summary>
        /// worldPositionStays is ignored: the local position, rotation and scale are kept, so the
        /// world values change with the new parent, where Unity with true keeps the world ones.
        /// </summary>
        public virtual void SetParent(Transform p, bool worldPositionStays)
        {
            if (m_Parent == p) return;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_Parent != null) { m_Parent.children.Remove(this); UI.LayoutGroup.MarkDirty(m_Parent); }
            else Engine.roots.Remove(gameObject);
            m_Parent = p;
            if (p != null) { p.children.Add(this); UI.LayoutGroup.MarkDirty(p); }
            else if (!destroyed && !gameObject.destroyed) Engine.roots.Add(gameObject);
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive) Engine.Activate(gameObject);
            else if (!isActive && wasActive) Engine.Deactivate(gameObject);
        }

        /// <summary>Finds the child at path; a missing one is created, as the unwritten scene would hold it.</summary>
        public Transform FindChild(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null)
                {
                    var go = new GameObject(part);
                    next = go.transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }
        /// <summary>
        /// As with FindChild, a missing path creates a child where Unity returns null.
        /// </summary>
        public Transform Find(string path) { return FindChild(path); }

        internal IEnumerable<Transform> Walk(bool includeInactive)
        {
            foreach (var c in children.ToArray())
            {
                if (!includeInactive && !c.gameObject.m_Active) continue;
                yield return c;
                foreach (var d in c.Walk(includeInactive)) yield return d;
            }
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (!includeInactive && !gameObject.activeInHierarchy) return list.ToArray();
            list.AddRange(gameObject.GetComponents<T>());
            foreach (var t in Walk(includeInactive)) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        public new T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.m_Parent)
            {
                var a = t.gameObject.GetComponents<T>();
                if (a.Length > 0) return a[0];
            }
            return default(T);
        }

        public Vector3 localPosition { get { return LocalPosition(); } set { SetLocalPosition(value); } }
        internal virtual Vector3 LocalPosition() { return m_LocalPosition; }
        internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(x, y, z, Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            var q = Quaternion.Euler(new Vector3(x, y, z));
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        // A new child stretches over its parent; a root is Screen-sized.
        Vector2 m_AnchorMin = Vector2.zero, m_AnchorMax = Vector2.one, m_AnchoredPosition, m_SizeDelta, m_Pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; Dirty(); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; Dirty(); } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; Dirty(); } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; Dirty(); } }

        void Dirty() { UI.LayoutGroup.MarkDirty(this); if (m_Parent != null) UI.LayoutGroup.MarkDirty(m_Parent); }

        Vector2 ParentSize()
        {
            var p = m_Parent as RectTransform;
            return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
        }

        public Rect rect
        {
            get
            {
                Vector2 size = m_Parent == null && m_AnchorMin == Vector2.zero && m_AnchorMax == Vector2.one && m_SizeDelta == Vector2.zero
                    ? new Vector2(Screen.width, Screen.height)
                    : Vector2.Scale(ParentSize(), m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                if (m_Parent == null && m_AnchorMin == m_AnchorMax) size = m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference()
        {
            var p = m_Parent as RectTransform;
            if (p == null) return Vector2.zero;
            var pr = p.rect;
            return new Vector2(
                pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }
        internal override Vector3 LocalPosition()
        {
            var a = AnchorReference();
            return new Vector3(a.x + m_AnchoredPosition.x, a.y + m_AnchoredPosition.y, m_LocalPosition.z);
        }
        internal override void SetLocalPosition(Vector3 v)
        {
            var a = AnchorReference();
            m_AnchoredPosition = new Vector2(v.x - a.x, v.y - a.y);
            m_LocalPosition.z = v.z;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            var min = m_AnchorMin; var max = m_AnchorMax; var sd = m_SizeDelta; var ap = m_AnchoredPosition;
            min[axis] = a; max[axis] = a; sd[axis] = size;
            ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchorMin = min; anchorMax = max; sizeDelta = sd; anchoredPosition = ap;
        }
    }
}
