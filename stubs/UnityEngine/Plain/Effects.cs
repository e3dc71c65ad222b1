// Stand-in for the Unity engine (UnityEngine) and the Post Processing Stack v2 package: particles, canvases and post-processing volumes; they keep what the code sets and draw nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_simulationSpeed = 1f;
        bool m_playing;

        public bool isPlaying => m_playing;
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Systems(withChildren)) p.m_playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) p.m_playing = false; }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // Like Unity's module: a handle whose setters change the system it came from.
        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float simulationSpeed { get => m_system.m_simulationSpeed; set => m_system.m_simulationSpeed = value; }
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class CanvasRenderer : Component
    {
        Color m_color = Color.white;
        public void SetColor(Color color) => m_color = color;
        public Color GetColor() => m_color;
        public void SetAlpha(float alpha) => m_color.a = alpha;
        public float GetAlpha() => m_color.a;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessProfile : Object { }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }
}

namespace UnityEngine.Rendering { internal class NamespaceHolder { } }
namespace UnityEngine.iOS { internal class NamespaceHolder { } }
namespace UnityEngine.Networking { internal class NamespaceHolder { } }
