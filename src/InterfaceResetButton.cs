/*
 * When the UIButtonExtended on this object is clicked, opens a confirmation dialog with localized
 * text. It resets all UI positions through UIPositionSaver only when the user confirms.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterfaceResetButton : MonoBehaviour
{
    private UIButtonExtended m_myButton;

    public void Awake()
    {
        m_myButton = GetComponent<UIButtonExtended>();
        if (m_myButton == null)
        {
            Destroy(this);
        }
    }

    public void Start()
    {
        m_myButton.onClick.AddListener(ButtonClicked);
    }

    private void ButtonClicked()
    {
        WindowDialog.Instance.OpenConfirmation(UIManager.GetLngInterface("Confirmation.ResetInterface"), OnConfirmation,null);
    }

    /// <summary>
    /// Dialog callback: a false b returns without resetting, and data is the null passed when the
    /// dialog opened.
    /// </summary>
    void OnConfirmation(bool b, object data)
    {
        if (!b)
            return;
        UIPositionSaver.ResetAllUIs();
    }
}
