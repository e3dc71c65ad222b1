using UnityEngine;

/// <summary>
/// Background music and the mute-when-inactive setting (kept in PlayerPrefs), applied when focus changes.
/// </summary>
[Manager("Audio Manager")]
public sealed class SGAudioManager : BaseManager<SGAudioManager>
{
    public SGAudioManager() { }

    public override void OnAwake()
    {
        ManagerUpdater.OnFocusChanged += OnFocusChanged;
    }

    // Losing focus pauses all audio when the setting is on; regaining it resumes.
    void OnFocusChanged(bool hasFocus)
    {
        if (IsMutingWhenInactive || hasFocus)
            AudioListener.pause = !hasFocus;
    }

    public bool IsMutingWhenInactive
    {
        get { return PlayerPrefs.GetInt("MuteWhenInactive", 1) == 1; }
        set { PlayerPrefs.SetInt("MuteWhenInactive", value ? 1 : 0); }
    }

    /// <summary>
    /// Keeps the source playing when it already plays that clip.
    /// </summary>
    public void PlayMusic(AudioSource source, string key)
    {
        AudioClip clip = BaseManager<SGDataManager>.Instance.LoadAudioBGM(key);
        if (source.clip == clip && source.isPlaying)
            return;
        source.clip = clip;
        source.Play();
    }
}
