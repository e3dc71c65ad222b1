// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (coroutines, lifecycle hooks).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Component forwards tags and lookups to its GameObject. Setting enabled runs OnEnable or
    /// OnDisable only after Awake and while the object is active in the hierarchy, and coroutine
    /// calls go to Coroutine.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        internal override string GetName() => m_gameObject != null ? m_gameObject.m_name : m_name;
        internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.m_name = value; else m_name = value; }
        /// <summary>
        /// Only the strings are compared, so an undefined tag gives false here, where Unity reports
        /// an error.
        /// </summary>
        public bool CompareTag(string t) => m_gameObject.tag == t;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && m_gameObject.activeInHierarchy)
                    Lifecycle.Call(mb, value ? mb.Hooks.OnEnable : mb.Hooks.OnDisable);
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        Lifecycle.Hooks m_hooks;
        internal Lifecycle.Hooks Hooks => m_hooks ??= Lifecycle.HooksOf(GetType());

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, 0);
            var c = Coroutine.Start(this, (IEnumerator)m.Invoke(this, null));
            if (c != null) c.m_methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.m_owner == this && c.m_root == routine);
        public void StopCoroutine(string methodName) => Coroutine.StopWhere(c => c.m_owner == this && c.m_methodName == methodName);
        public void StopAllCoroutines() => Coroutine.StopWhere(c => c.m_owner == this);
        public static void print(object message) => Debug.Log(message);
    }
}
