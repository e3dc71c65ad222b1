// Stand-in for the Thread Ninja asset (CielaSpike): a frame-loop coroutine whose background stretches run on a worker thread (Ninja.JumpToUnity / JumpBack switch).
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike
{
    public static class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task);
        }
    }

    public class Task : IEnumerator
    {
        readonly IEnumerator m_routine;
        volatile TaskState m_state = TaskState.Init;
        volatile bool m_background = true; // a task starts on a worker
        volatile object m_current;
        Thread m_worker;

        public Task(IEnumerator routine)
        {
            m_routine = routine;
        }

        public TaskState State { get { return m_state; } }
        public object Current { get { return m_current; } }

        public void Cancel()
        {
            if (m_state == TaskState.Init || m_state == TaskState.Running) m_state = TaskState.Cancelled;
        }

        public void Reset() { throw new NotSupportedException(); }

        // Run by the frame loop: waits (a frame at a time) while a worker has the routine.
        public bool MoveNext()
        {
            if (m_state == TaskState.Init) m_state = TaskState.Running;
            while (m_state == TaskState.Running)
            {
                if (m_background)
                {
                    if (m_worker == null)
                    {
                        m_worker = new Thread(RunBackground) { IsBackground = true, Name = "ThreadNinja" };
                        m_worker.Start();
                    }
                    if (m_worker.IsAlive)
                    {
                        m_current = null;
                        return true;
                    }
                    m_worker = null;
                    continue;
                }
                if (!Step()) break;
                if (m_current == Ninja.JumpBack) m_background = true;
                else if (m_current != Ninja.JumpToUnity) return true;
            }
            return false;
        }

        void RunBackground()
        {
            while (m_state == TaskState.Running && Step())
            {
                if (m_current == Ninja.JumpToUnity)
                {
                    m_background = false;
                    return;
                }
            }
        }

        bool Step()
        {
            try
            {
                if (m_routine.MoveNext())
                {
                    m_current = m_routine.Current;
                    return true;
                }
                if (m_state == TaskState.Running) m_state = TaskState.Done;
            }
            catch (Exception e)
            {
                m_state = TaskState.Error;
                Debug.LogException(e);
            }
            return false;
        }
    }
}
