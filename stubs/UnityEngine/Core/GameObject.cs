// Stand-in for the Unity engine (UnityEngine): GameObject with components, activation, tags, layers and scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Each new object joins s_all and its target scene with a Transform first, which is swapped
    /// for a RectTransform when one is asked for. AddComponent adds RequireComponent types first
    /// and hands the new component to Lifecycle.Awaken only while the object is active in the
    /// hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal SceneData m_scene;
        internal bool m_activeSelf = true;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when set to a tag that
        /// is not defined.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, null, SceneManager.TargetScene) { }
        public GameObject(string name, params Type[] components) : this(name, components, SceneManager.TargetScene) { }
        internal GameObject(string name, Type[] components, SceneData scene)
        {
            m_name = name;
            m_scene = scene;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            s_all.Add(this);
            if (components != null) foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public Scene scene => new Scene(m_transform.root.gameObject.m_scene);
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) Lifecycle.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(m_transform is RectTransform)) return ReplaceTransform();
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Lifecycle.Awaken(c);
            return c;
        }
        internal void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); if (c is Collider col) Physics.s_colliders.Add(col); }

        RectTransform ReplaceTransform()
        {
            Transform old = m_transform;
            var rt = new RectTransform { m_gameObject = this, m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale, m_parent = old.m_parent };
            rt.m_children.AddRange(old.m_children);
            foreach (Transform c in rt.m_children) c.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
        public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool inactive, List<T> list)
        {
            if (!inactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform c in go.m_transform.m_children.ToArray()) Collect(c.m_gameObject, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
                if (t.m_gameObject.activeInHierarchy) { T c = t.m_gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => s_all.FirstOrDefault(g => !g.m_destroyed && g.tag == tag && g.activeInHierarchy && !g.m_destroyed);
        public static GameObject Find(string name) => s_all.FirstOrDefault(g => !g.m_destroyed && g.m_name == name && g.activeInHierarchy && !g.m_destroyed);

        /// <summary>
        /// Only Cube gets a collider, and the mesh is empty apart from its name. Unity gives each
        /// primitive its shape's mesh and a matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
