/*
 * Binds a slider to one camera setting chosen by ValueType. With a CameraController on the main
 * camera it reads and writes that controller directly. Otherwise it falls back to PlayerPrefs
 * under "Camera" plus the enum name, defaulting to 1. The label shows the value rounded to one
 * decimal.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISettingsCamera : MonoBehaviour {

    public enum CameraValues { SensitivityX, SensitivityY, Damping }

    public CameraValues ValueType;
    public Slider TargetSlider;
    public TextMeshProUGUI TargetValueText;

    private CameraController m_camController;

    private void Start() {
        m_camController = Camera.main.GetComponent<CameraController>();

        float f = 0;
        if (m_camController != null) {
            if (ValueType == CameraValues.SensitivityX) {
                f = m_camController.SensitivityX;
            } else if (ValueType == CameraValues.SensitivityY) {
                f = m_camController.SensitivityY;
            } else if (ValueType == CameraValues.Damping) {
                f = m_camController.DampingMultiplicator;
            }
        } else {
            // For example, SensitivityX uses the key CameraSensitivityX.
            f = PlayerPrefs.GetFloat("Camera" + ValueType.ToString(), 1);
        }

        refreshText(f);
        // The listener is added after the slider is set, so this initial assignment does not write
        // back.
        TargetSlider.value = f;
        TargetSlider.onValueChanged.AddListener(ValueChanged);
    }

    private void ValueChanged(float value) {
        if (m_camController != null) {
            if (ValueType == CameraValues.SensitivityX) {
                m_camController.SensitivityX = value;
            } else if (ValueType == CameraValues.SensitivityY) {
                m_camController.SensitivityY = value;
            } else if (ValueType == CameraValues.Damping) {
                m_camController.DampingMultiplicator = value;
            }
        } else {
            PlayerPrefs.SetFloat("Camera" + ValueType.ToString(), value);
        }
        refreshText(value);
    }

    private void refreshText(float value) {
        TargetValueText.text = System.Math.Round(value, 1).ToString();
    }

}
