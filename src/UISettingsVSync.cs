/*
 * Binds a toggle to the quality manager's VSync setting, starting from its current value and
 * applying each change through setVSync.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsVSync : MonoBehaviour {

    public Toggle TargetToggle;

    private void Start() {
        TargetToggle.isOn = BaseManager<QualityManager>.Instance.isVSync;
        TargetToggle.onValueChanged.AddListener(ValueChanged);
    }

    private void OnDestroy() {
        TargetToggle.onValueChanged.RemoveListener(ValueChanged);
    }

    private void ValueChanged(bool b) {
        BaseManager<QualityManager>.Instance.setVSync(b);
    }

}
