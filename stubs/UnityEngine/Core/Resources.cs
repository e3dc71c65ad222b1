// Stand-in for the Unity engine (UnityEngine): Resources.Load (TextAssets from files, blank placeholders otherwise) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        readonly string m_text;
        public TextAsset(string text) { m_text = text; m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(string file, string name) { m_name = name; m_bytes = File.ReadAllBytes(file); m_text = File.ReadAllText(file); }
        public string text => m_text;
        public byte[] bytes => m_bytes;
        public override string ToString() => m_text;
    }

    public static class Resources
    {
        // Set by the host: fills in the prefab placeholder made for a path (it sits inactive in a hidden holder).
        public static Action<string, GameObject> PrefabBuilder;
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        static GameObject s_holder;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (s_cache.TryGetValue((path, type), out Object cached) && cached) return cached;
            string name = Path.GetFileName(path);
            Object asset;
            if (type == typeof(TextAsset))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")) : null;
                asset = file == null ? null : new TextAsset(file, name);
            }
            else if (type == typeof(GameObject))
            {
                if (!s_holder) { s_holder = new GameObject("Resources", null, (SceneManagement.SceneData)null); s_holder.m_activeSelf = false; }
                // Any path yields a GameObject placeholder here, even with no prefab behind it,
                // whereas Unity returns null.
                var go = new GameObject(name, null, (SceneManagement.SceneData)null);
                go.m_transform.m_parent = s_holder.m_transform;
                s_holder.m_transform.m_children.Add(go.m_transform);
                PrefabBuilder?.Invoke(path, go);
                asset = go;
            }
            else { asset = (Object)Activator.CreateInstance(type, true); asset.m_name = name; }
            s_cache[(path, type)] = asset;
            return asset;
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        internal static void Clear() { s_cache.Clear(); s_holder = null; }
    }
}
