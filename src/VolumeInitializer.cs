/*
 * Applies saved mixer volumes once at start, after publishing the mixer statically. Keys never
 * saved read as -100 and are skipped, and -50 or below is sent as -80. The component then removes
 * itself.
 */
using UnityEngine;
using UnityEngine.Audio;

public class VolumeInitializer : MonoBehaviour {

    public static AudioMixer MainAudioMixer;
    public AudioMixer AudioMixer;
    public string[] VolumeKeys;

    public void Start() {
        MainAudioMixer = AudioMixer;
        foreach (string key in VolumeKeys) {
            float f = PlayerPrefs.GetFloat(key, -100);
            if (f > -100) {
                AudioMixer.SetFloat(key, f <= -50 ? -80 : f);
            }
        }
        Destroy(this);
    }

}
