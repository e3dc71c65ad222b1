// Stand-in for the Unity engine (UnityEngine): renderers, meshes, materials, textures, lights, render and quality settings (the quality level kept in the PlayerPrefs); they keep what the code sets and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum ShadowQuality { Disable, HardOnly, All }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool m_instanced;

        // Reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                if (!m_instanced)
                {
                    sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" } : new Material { name = "Default-Material (Instance)" };
                    m_instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Vector2[] uv = new Vector2[0];
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Material() { }
        public Material(Material source) { foreach (var kv in source.m_colors) m_colors[kv.Key] = kv.Value; name = source.name; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => m_colors[name] = value;
        public Color GetColor(string name) => m_colors.TryGetValue(name, out var c) ? c : Color.white;
    }

    public class Shader : Object
    {
        public static void WarmupAllShaders() { }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture
    {
        public int width, height;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }
    public class Sprite : Object { }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog;
    }

    public static class QualitySettings
    {
        // Six levels (0..5) as the game's tables expect; the stand-in starts on the middle one. The player keeps the
        // chosen level between runs in its PlayerPrefs, as Unity's player does.
        const string Key = "UnityGraphicsQuality";
        public static int vSyncCount = 1;
        public static ShadowQuality shadows = ShadowQuality.All;
        public static int GetQualityLevel() => PlayerPrefs.GetInt(Key, 3);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => PlayerPrefs.SetInt(Key, Mathf.Clamp(index, 0, 5));
    }
}
