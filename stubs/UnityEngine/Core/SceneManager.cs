// Stand-in for the Unity engine (UnityEngine.SceneManagement): the list of loaded scenes, loads and unloads at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int s_next;
        public readonly int handle = ++s_next;
        public string name;
        public bool loaded;
    }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }
        public string name => m_data?.name;
        public int handle => m_data?.handle ?? 0;
        public bool IsValid() => m_data != null && SceneManager.s_scenes.Contains(m_data);
        public bool isLoaded => IsValid() && m_data.loaded;
        public GameObject[] GetRootGameObjects() => SceneManager.Roots(m_data);
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
    }

    public static class SceneManager
    {
        public static Action<string> SceneBuilder;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        static readonly List<(SceneData scene, LoadSceneMode mode, AsyncOperation op, bool unload)> s_pending = new List<(SceneData, LoadSceneMode, AsyncOperation, bool)>();
        internal static SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };
        static SceneData s_active, s_building;

        internal static SceneData TargetScene
        {
            get
            {
                if (s_building != null) return s_building;
                if (s_active == null) { s_active = new SceneData { name = "Untitled", loaded = true }; s_scenes.Add(s_active); }
                return s_active;
            }
        }
        internal static GameObject[] Roots(SceneData s) => GameObject.s_all.Where(g => g.m_transform.m_parent == null && g.m_scene == s && s != null && !g.m_destroyed).ToArray();

        public static int sceneCount => s_scenes.Count;
        public static Scene GetActiveScene() => new Scene(s_active);
        public static Scene GetSceneByName(string name) => new Scene(s_scenes.FirstOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_active = scene.m_data;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Any name is accepted and handed to SceneBuilder, while Unity loads only scenes in
            // the build and logs an error for others.
            var s = new SceneData { name = sceneName };
            s_scenes.Add(s);
            Queue((s, mode, new AsyncOperation(), false));
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Any valid scene is queued, the last loaded one included; Unity refuses to unload the
            // last loaded scene.
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            Queue((scene.m_data, LoadSceneMode.Additive, op, true));
            return op;
        }
        static void Queue((SceneData, LoadSceneMode, AsyncOperation, bool) item)
        {
            s_pending.Add(item);
            // Outside a frame the load or unload finishes before the call returns, while Unity's
            // LoadScene completes in the next frame.
            if (!PlayerLoopRunner.InFrame) RunPending();
        }

        internal static void RunPending()
        {
            while (s_pending.Count > 0)
            {
                var (scene, mode, op, unload) = s_pending[0];
                s_pending.RemoveAt(0);
                if (unload) Unload(scene);
                else if (s_scenes.Contains(scene)) Load(scene, mode);
                op.isDone = true;
            }
        }

        static void Load(SceneData scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData other in s_scenes.ToArray()) if (other != scene) Unload(other);
            if (mode == LoadSceneMode.Single || s_active == null) s_active = scene;
            var deferred = new List<Component>();
            var (building, outer) = (s_building, Lifecycle.s_deferred);
            s_building = scene;
            Lifecycle.s_deferred = deferred;
            try { SceneBuilder?.Invoke(scene.name); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = building; Lifecycle.s_deferred = outer; }
            scene.loaded = true;
            Lifecycle.RunDeferred(deferred);
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        static void Unload(SceneData scene)
        {
            if (!s_scenes.Contains(scene)) return;
            foreach (GameObject root in Roots(scene)) Lifecycle.DestroyNow(root);
            s_scenes.Remove(scene);
            if (s_active == scene) s_active = s_scenes.FirstOrDefault(s => s.loaded);
        }

        internal static void Clear() { s_scenes.Clear(); s_pending.Clear(); s_active = s_building = null; }
    }
}
