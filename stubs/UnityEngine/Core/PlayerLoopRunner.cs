// Stand-in for the Unity engine (UnityEngine): the player loop that the host drives one frame at a time, and Time.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested { get; internal set; }
        internal static bool InFrame;
        // Edit mode, as the editor runs an open scene: only [ExecuteInEditMode] behaviours get their frame calls.
        public static bool EditMode { get => !Application.isPlaying; set => Application.isPlaying = !value; }
        static bool Runs(MonoBehaviour mb) => Application.isPlaying || mb.GetType().IsDefined(typeof(ExecuteInEditMode), true);

        public static void RunFrame()
        {
            InFrame = true;
            try
            {
                // Each frame advances the clock by the fixed FrameTime rather than by real elapsed
                // time as Unity does, so deltaTime is always FrameTime times timeScale.
                Time.Advance(FrameTime);
                RunStarts();
                while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Time.s_inFixed = true;
                    Each(h => h.FixedUpdate);
                    Time.s_inFixed = false;
                }
                Physics.UpdateTriggers();
                RunStarts();
                Each(h => h.Update);
                Coroutine.Resume(false);
                Each(h => h.LateUpdate);
                Coroutine.Resume(true);
                Animator.Tick();
                Lifecycle.RunDestroyQueue();
                SceneManager.RunPending();
            }
            finally { InFrame = false; Input.EndFrame(); }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
                if (!mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled && Runs(mb)) { mb.m_started = true; Lifecycle.Call(mb, mb.Hooks.Start); }
        }
        static void Each(System.Func<Lifecycle.Hooks, MethodInfo> hook)
        {
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled && Runs(mb)) Lifecycle.Call(mb, hook(mb.Hooks));
        }
        static void All(System.Func<Lifecycle.Hooks, MethodInfo> hook, bool arg)
        {
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, hook(mb.Hooks), arg);
        }
        public static void RaiseFocus(bool focus) => All(h => h.OnApplicationFocus, focus);
        public static void RaisePause(bool pause) => All(h => h.OnApplicationPause, pause);

        // Closing the player destroys every object (OnDisable, OnDestroy), as Unity does when it quits.
        public static void Shutdown()
        {
            foreach (GameObject go in GameObject.s_all.ToArray()) if (go.m_transform.m_parent == null && !go.m_destroyed) Lifecycle.DestroyNow(go);
        }

        public static void Reset()
        {
            Shutdown();
            GameObject.s_all.Clear();
            Lifecycle.s_behaviours.Clear();
            Lifecycle.ClearQueue();
            Coroutine.s_running.Clear();
            SceneManager.Clear();
            Resources.Clear();
            Physics.Clear();
            Input.ResetAll();
            Time.Reset();
            Application.ResetPath();
            QuitRequested = false;
            EditMode = false;
        }
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
        static float s_delta, s_unscaledDelta;
        internal static float s_fixedTime;
        internal static bool s_inFixed;
        /// <summary>
        /// time keeps the frame's value while FixedUpdate runs in this stub, whereas Unity returns
        /// fixedTime there.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;
        public static float unscaledDeltaTime => s_unscaledDelta;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            frameCount++;
            s_unscaledDelta = dt;
            s_delta = dt * timeScale;
            unscaledTime += dt;
            time += s_delta;
        }
        internal static void Reset() { time = unscaledTime = s_delta = s_unscaledDelta = s_fixedTime = 0; frameCount = 0; timeScale = 1f; s_clock.Restart(); }
    }
}
