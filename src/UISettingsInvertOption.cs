/*
 * Binds a toggle to inverting the camera's X or Y axis. It uses the main camera's CameraController
 * when present, and otherwise a PlayerPrefs int under "Camera" plus the enum name, stored as 1 or
 * 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsInvertOption : MonoBehaviour {

    public enum EInvertType { InvertX, InvertY }

    public EInvertType InvertType;
    public Toggle TargetToggle;

    private CameraController m_camController;

    private void Start() {
        m_camController = Camera.main.GetComponent<CameraController>();

        bool b = false;
        if (m_camController != null) {
            if (InvertType == EInvertType.InvertX) {
                b = m_camController.InvertX;
            } else if (InvertType == EInvertType.InvertY) {
                b = m_camController.InvertY;
            }
        } else {
            // Any nonzero stored value counts as inverted; a missing key reads as 0, which is off.
            b = PlayerPrefs.GetInt("Camera" + InvertType.ToString(), 0) == 0 ? false : true;
        }


        TargetToggle.isOn = b;
        TargetToggle.onValueChanged.AddListener(ValueChanged);
    }

    private void OnDestroy() {
        TargetToggle.onValueChanged.RemoveListener(ValueChanged);
    }

    /// <summary>
    /// The controller lookup from Start decides where changes go for this object's whole life.
    /// </summary>
    private void ValueChanged(bool b) {
        if (m_camController != null) {
            if (InvertType == EInvertType.InvertX) {
                m_camController.InvertX = b;
            } else if (InvertType == EInvertType.InvertY) {
                m_camController.InvertY = b;
            }
        } else {
            PlayerPrefs.SetInt("Camera" + InvertType.ToString(), b ? 1 : 0);
        }
    }

}
