/*
 * Binds a toggle to the audio manager's mute-when-inactive setting: the toggle starts at the
 * stored value and each change writes straight back.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsAudioMuting : MonoBehaviour {

    public Toggle TargetToggle;

    private void Start() {
        TargetToggle.isOn = BaseManager<SGAudioManager>.Instance.IsMutingWhenInactive;
        TargetToggle.onValueChanged.AddListener(ValueChanged);
    }

    private void OnDestroy() {
        TargetToggle.onValueChanged.RemoveListener(ValueChanged);
    }

    private void ValueChanged(bool b) {
        BaseManager<SGAudioManager>.Instance.IsMutingWhenInactive = b;
    }

}
