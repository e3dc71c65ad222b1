// Stand-in for the Unity engine (UnityEngine): Transform hierarchy (local/world position, rotation, scale) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition = new Vector3(0, 0, 0);
        internal Quaternion m_localRotation = QMath.Identity;
        internal Vector3 m_localScale = new Vector3(1, 1, 1);
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        // When it last changed, on one clock for all transforms: the physics stand-in keeps a collider's bounds while its chain is unchanged.
        internal static long s_clock;
        internal long m_changed;
        void Changed() => m_changed = ++s_clock;

        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; Changed(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; Changed(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; Changed(); } }
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); Changed(); }
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : QMath.Mul(m_parent.rotation, m_localRotation);
            set { m_localRotation = m_parent == null ? value : QMath.Mul(QMath.Inverse(m_parent.rotation), value); Changed(); }
        }
        public Vector3 lossyScale => m_parent == null ? m_localScale : QMath.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => QMath.Rotate(rotation, new Vector3(0, 0, 1));
        public Vector3 right => QMath.Rotate(rotation, new Vector3(1, 0, 0));
        public Vector3 up => QMath.Rotate(rotation, new Vector3(0, 1, 0));

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = QMath.Rotate(m_localRotation, QMath.Scale(m_localScale, p)) + m_localPosition;
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            Vector3 v = QMath.Rotate(QMath.Inverse(m_localRotation), p - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => QMath.Rotate(rotation, d);
        public Vector3 InverseTransformDirection(Vector3 d) => QMath.Rotate(QMath.Inverse(rotation), d);
        public void Rotate(Vector3 eulers) => localRotation = QMath.Mul(m_localRotation, Quaternion.Euler(eulers));
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        /// <summary>
        /// A root always reports 0 and SetSiblingIndex ignores it, whereas Unity orders roots
        /// within their scene.
        /// </summary>
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (m_parent == null) return; var l = m_parent.m_children; l.Remove(this); l.Insert(System.Math.Min(System.Math.Max(index, 0), l.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// Nothing stops a transform becoming its own ancestor here, which Unity refuses with an
        /// error.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            GameObject go = m_gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            if (m_parent == null) { if (p != null) go.m_scene = null; }
            else { m_parent.m_children.Remove(this); if (p == null) go.m_scene = m_parent.root.m_gameObject.m_scene; }
            m_parent = p;
            Changed();
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                rotation = rot; position = pos;
                if (p != null) { Vector3 ps = p.lossyScale; m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z)); }
                else m_localScale = scale;
            }
            if (wasActive != go.activeInHierarchy) Lifecycle.ActiveChanged(go, !wasActive);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in t.m_children) if (c.m_gameObject.m_name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => new Vector2(m_localPosition.x, m_localPosition.y); set => localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        /// <summary>
        /// Size comes from sizeDelta alone, so it matches Unity only when anchorMin equals
        /// anchorMax; Unity adds the parent's size times the anchor spread.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    // Quaternion/Vector helpers the hierarchy needs, written on the fields so they don't depend on which operators exist.
    internal static class QMath
    {
        internal static readonly Quaternion Identity = Q(0, 0, 0, 1);
        internal static Quaternion Q(float x, float y, float z, float w) { var q = new Quaternion(); q.x = x; q.y = y; q.z = z; q.w = w; return q; }
        internal static Quaternion Inverse(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; if (n == 0) n = 1; return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
        internal static Quaternion Mul(Quaternion a, Quaternion b) => Q(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + (q.y * tz - q.z * ty), v.y + q.w * ty + (q.z * tx - q.x * tz), v.z + q.w * tz + (q.x * ty - q.y * tx));
        }
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }
}
