// Stand-in for the Unity engine (UnityEngine): Animator, its controller asset and animation events; they keep what the code sets and animate nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal int m_tagHash;
        public int tagHash => m_tagHash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_tagHash;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;
        // Nothing plays, so every layer stays in its entry state; the game's controllers tag it "None".
        public string currentStateTag = "None";
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>(); // bool and trigger parameters

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_tagHash = StringToHash(m_playing.TryGetValue(layerIndex, out Clip c) ? c.Tag : currentStateTag) };
        public void SetFloat(string name, float value) => m_floats[StringToHash(name)] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public void SetTrigger(string name) { m_bools[StringToHash(name)] = true; Play(name); }
        public void SetBool(string name, bool value) { m_bools[StringToHash(name)] = value; if (value) Play(name); }
        public bool GetBool(string name) => m_bools.TryGetValue(StringToHash(name), out bool v) && v;

        // Host: the clip a parameter the code drives starts (null: none), its layer's tag and the animation event it raises.
        public class Clip { public int Layer; public string Tag, Event; public AnimationEvent Parameter = new AnimationEvent(); }
        public static System.Func<Animator, string, Clip> Clips;
        readonly Dictionary<int, Clip> m_playing = new Dictionary<int, Clip>();
        static readonly List<Animator> s_playing = new List<Animator>();

        void Play(string parameter)
        {
            Clip clip = Clips?.Invoke(this, parameter);
            if (clip == null || m_playing.ContainsKey(clip.Layer)) return;
            m_playing[clip.Layer] = clip;
            if (!s_playing.Contains(this)) s_playing.Add(this);
        }

        // End of a frame: each playing clip raises its event on the animator's object, and its layer returns to the entry state.
        internal static void Tick()
        {
            foreach (Animator a in s_playing.ToArray())
            {
                s_playing.Remove(a);
                var clips = new List<Clip>(a.m_playing.Values);
                a.m_playing.Clear();
                if (a.m_destroyed || a.m_gameObject == null) continue;
                foreach (Clip c in clips)
                    foreach (Component mb in a.m_gameObject.m_components.ToArray())
                        if (mb is MonoBehaviour b && !b.m_destroyed && Lifecycle.FindMethod(b.GetType(), c.Event, 1) is System.Reflection.MethodInfo m) Lifecycle.Call(b, m, c.Parameter);
            }
        }
        public void Rebind() { m_floats.Clear(); m_bools.Clear(); }

        // CRC-32 of the UTF-8 name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }
    }

    public class AnimationEvent
    {
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
    }
}
