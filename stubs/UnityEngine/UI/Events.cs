// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityAction; listeners added in code run on Invoke.
// Persistent listeners (a method of an object, as the inspector or UnityEditor.Events.UnityEventTools sets them) are
// serialized with the event, so Instantiate carries them over onto the copy's objects; those added in code are not.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        [Serializable] internal class PersistentCall { public Object m_Target; public string m_MethodName; }
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        public void RemoveAllListeners() { m_Calls.Clear(); }
        // A snapshot, so listeners added or removed during Invoke take effect next time; the persistent ones come first.
        internal Delegate[] Calls(Type action)
        {
            return m_PersistentCalls.Select(c => Delegate.CreateDelegate(action, c.m_Target, c.m_MethodName)).Concat(m_Calls).ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void Invoke() { foreach (var c in Calls(typeof(UnityAction))) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var c in Calls(typeof(UnityAction<T0>))) ((UnityAction<T0>)c)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { m_Calls.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls(typeof(UnityAction<T0, T1>))) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        /// <summary>Adds the method of an object as a persistent listener, as the inspector does.</summary>
        public static void AddPersistentListener(UnityEngine.Events.UnityEvent unityEvent, UnityEngine.Events.UnityAction call)
        {
            unityEvent.m_PersistentCalls.Add(new UnityEngine.Events.UnityEventBase.PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name });
        }
    }
}
