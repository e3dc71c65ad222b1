/*
 * Binds a slider to one exposed mixer volume in decibels. The value is kept between -50 and 0, and
 * each change is saved to PlayerPrefs under the same name.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;

public class UISettingsVolume : MonoBehaviour {

    public AudioMixer AudioMixer;
    public string VolumeVariable;
    public Slider TargetSlider;
    public TextMeshProUGUI TargetValueText;

    private void Start() {
        if (AudioMixer.GetFloat(VolumeVariable, out float value)) {
            value = ClampVolume(value);
            TargetSlider.value = value;
            refreshText(value);
        } else {
            Debug.LogWarning("Could not find '" + VolumeVariable + "' on Master Mixer");
        }
        TargetSlider.onValueChanged.AddListener(ValueChanged);
    }

    private void ValueChanged(float value) {
        value = ClampVolume(value);
        PlayerPrefs.SetFloat(VolumeVariable, value);
        // The bottom of the range is sent to the mixer as -80 instead of -50.
        AudioMixer.SetFloat(VolumeVariable, value <= -50 ? -80 : ClampVolume(value));

        refreshText(value);
    }

    private void refreshText(float value) {
        // Maps -50..0 onto 0..100; for example, -20 becomes 2 * 30 = 60.
        TargetValueText.text = Mathf.RoundToInt(2 * (value + 50)).ToString();
    }

    private float ClampVolume(float f) {
        if (f <= -50) {
            return -50;
        } else if (f >= 0) {
            return 0;
        }
        return f;
    }

}
