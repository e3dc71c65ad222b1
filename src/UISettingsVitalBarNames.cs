/*
 * Binds a toggle to whether vital bars show names, reading the state at start and applying each
 * change through VitalBar.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsVitalBarNames : MonoBehaviour {

    public Toggle TargetToggle;

    private void Start() {
        TargetToggle.isOn = VitalBar.isVitalBarNameShowing();
        TargetToggle.onValueChanged.AddListener(ValueChanged);
    }

    private void OnDestroy() {
        TargetToggle.onValueChanged.RemoveListener(ValueChanged);
    }

    private void ValueChanged(bool b) {
        VitalBar.setVitalBarNameShowing(b);
    }

}
