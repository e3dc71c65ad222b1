// Stand-in for the Unity engine (UnityEngine): the MonoBehaviour lifecycle (hooks found by reflection), destroy queue.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal sealed class Hooks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
                OnApplicationFocus, OnApplicationPause, OnTriggerEnter, OnTriggerExit;
        }
        static readonly Dictionary<Type, Hooks> s_hooks = new Dictionary<Type, Hooks>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        internal static List<Component> s_deferred;
        static bool s_killed;

        internal static Hooks HooksOf(Type t)
        {
            if (s_hooks.TryGetValue(t, out Hooks h)) return h;
            h = new Hooks();
            foreach (FieldInfo f in typeof(Hooks).GetFields())
                f.SetValue(h, FindMethod(t, f.Name, f.Name.StartsWith("OnApplication") || f.Name.StartsWith("OnTrigger") ? 1 : 0));
            return s_hooks[t] = h;
        }
        internal static MethodInfo FindMethod(Type t, string name, int args)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args) return m;
            return null;
        }
        internal static void Call(MonoBehaviour mb, MethodInfo m) => Invoke(mb, m, null);
        internal static void Call(MonoBehaviour mb, MethodInfo m, object arg) => Invoke(mb, m, new[] { arg });
        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null) return;
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_awoken) return;
            if (s_deferred != null) { s_deferred.Add(c); return; }
            mb.m_awoken = true;
            s_behaviours.Add(mb);
            Call(mb, mb.Hooks.Awake);
            if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Call(mb, mb.Hooks.OnEnable);
        }
        internal static void RunDeferred(List<Component> list)
        {
            foreach (Component c in list) if (!c.m_destroyed && c.m_gameObject.activeInHierarchy) Awaken(c);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.m_destroyed) continue;
                if (active) { if (!mb.m_awoken) Awaken(mb); else if (mb.m_enabled) Call(mb, mb.Hooks.OnEnable); }
                else if (mb.m_awoken) { if (mb.m_enabled) Call(mb, mb.Hooks.OnDisable); mb.StopAllCoroutines(); }
            }
            foreach (Transform t in go.m_transform.m_children.ToArray())
                if (t.m_gameObject.m_activeSelf) ActiveChanged(t.m_gameObject, active);
        }

        internal static void QueueDestroy(Object obj, float time) { lock (s_destroyQueue) s_destroyQueue.Add((obj, time)); }
        internal static void RunDestroyQueue()
        {
            List<Object> due = new List<Object>();
            lock (s_destroyQueue)
                for (int i = 0; i < s_destroyQueue.Count; i++)
                    if (s_destroyQueue[i].time <= Time.time) { due.Add(s_destroyQueue[i].obj); s_destroyQueue.RemoveAt(i--); }
            foreach (Object o in due) if (o) DestroyNow(o);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            if (s_killed) GameObject.s_all.RemoveAll(g => g.m_destroyed);
            s_killed = false;
        }
        internal static void ClearQueue() { lock (s_destroyQueue) s_destroyQueue.Clear(); }

        internal static void DestroyNow(Object obj)
        {
            // A Transform passed here is left untouched and no error is logged, where Unity logs
            // an error saying a Transform can't be destroyed on its own.
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                Transform t = go.m_transform;
                if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
                Kill(go, active);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                KillComponent(c, c.m_gameObject.activeInHierarchy);
                c.m_gameObject.m_components.Remove(c);
            }
            else if (!(obj is Component)) obj.m_destroyed = true;
        }
        static void Kill(GameObject go, bool active)
        {
            foreach (Transform t in go.m_transform.m_children.ToArray()) Kill(t.m_gameObject, active && t.m_gameObject.m_activeSelf);
            foreach (Component c in go.m_components.ToArray()) KillComponent(c, active);
            go.m_destroyed = true;
            s_killed = true;
        }
        static void KillComponent(Component c, bool active)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb && mb.m_awoken)
            {
                if (active && mb.m_enabled) Call(mb, mb.Hooks.OnDisable);
                mb.StopAllCoroutines();
                Call(mb, mb.Hooks.OnDestroy);
            }
            c.m_destroyed = true;
        }
    }
}
