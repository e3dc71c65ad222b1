// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions the game uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// All coroutines sit in one static list that Resume steps once their wait is over. The first
    /// step runs inside StartCoroutine, and a yielded IEnumerator runs nested on the same stack.
    /// </summary>
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// progress is only 0 or 1 here, while Unity reports values in between while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        float m_until;
        int m_frame;
        internal bool m_done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine };
            c.m_stack.Push(routine);
            s_running.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0 || m_owner.m_destroyed) { Stop(); return; }
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator inner) { m_stack.Push(inner); continue; }
                m_wait = y;
                m_frame = Time.frameCount;
                if (y is WaitForSeconds w) m_until = Time.time + w.m_seconds;
                return;
            }
        }

        bool Ready(bool endOfFrame)
        {
            switch (m_wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= m_until;
                case Coroutine c: return c.m_done;
                case AsyncOperation op: return op.isDone;
                default: return !endOfFrame && Time.frameCount > m_frame;
            }
        }

        internal void Stop() { m_done = true; m_stack.Clear(); }
        internal static void StopWhere(Predicate<Coroutine> match) { foreach (Coroutine c in s_running.ToArray()) if (match(c)) c.Stop(); }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_running.ToArray())
                if (!c.m_done && c.Ready(endOfFrame)) c.Step();
            s_running.RemoveAll(c => c.m_done);
        }
    }
}
