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
        readonly HashSet<int> m_triggers = new HashSet<int>();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_tagHash = StringToHash(currentStateTag) };
        public void SetFloat(string name, float value) => m_floats[StringToHash(name)] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public void SetTrigger(string name) => m_triggers.Add(StringToHash(name));
        public void Rebind() { m_floats.Clear(); m_triggers.Clear(); }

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
