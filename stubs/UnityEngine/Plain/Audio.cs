// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): the listener's pause, audio sources, clips and the mixer; they keep what the code sets and play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A placeholder clip holds no samples.
        internal float m_length;
        public float length => m_length;
    }

    public class AudioListener : Behaviour
    {
        // The paused state of all audio (no sound plays while set).
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        bool m_playing;
        float m_start;

        // Counts as playing until the clip's length (at this pitch) has passed since Play.
        public bool isPlaying => m_playing && clip != null && Time.time < m_start + clip.length / Math.Max(Math.Abs(pitch), 1e-6f);
        public void Play() { m_playing = clip != null; m_start = Time.time; }
        public void Stop() => m_playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        // Exposed parameters exist once set (the host sets the ones the mixer asset exposes).
        readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);
    }
}
