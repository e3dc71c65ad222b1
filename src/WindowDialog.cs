/*
 * Shows a single modal message box in one of two layouts: one OK button, or Yes and No buttons.
 * The public Open overloads fill it through OpenWindow. An optional callback and data object are
 * stored by SetCallback before opening. They are handed back once, with true for Yes or false for
 * No, when ClickYes or ClickNo hides the window. Overloads without a callback leave any callback
 * stored earlier in place.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowDialog : MonoBehaviour
{
    public static WindowDialog Instance;

    public TextMeshProUGUI TxtHeader;
    public TextMeshProUGUI TxtText;

    public GameObject BtnYes;
    public GameObject BtnNo;
    public GameObject BtnOK;

    public TextMeshProUGUI BtnYesText;
    public TextMeshProUGUI BtnNoText;
    public TextMeshProUGUI BtnOKText;

    private UIWindow m_window;

    /// <summary>
    /// Pending answer handler and its data, set before showing and consumed by doCallback.
    /// </summary>
    private Action<bool, object> m_result;
    private object m_data;

    private void Awake()
    {
        Instance = this;

        m_window = GetComponent<UIWindow>();
    }

    public void ClickYes()
    {
        m_window.Hide();
        doCallback(true);
    }

    public void ClickNo()
    {
        m_window.Hide();
        doCallback(false);
    }

    private void doCallback(bool b)
    {
		// Copies and clears the pending callback before invoking it. This lets a callback that
		// opens another dialog register its own callback without having it wiped.
		Action<bool, object> result = m_result;
		object data = m_data;
        m_result = null;
        m_data = null;
        if (result != null)
        {
			result(b, data);
        }
    }

    /// <summary>
    /// Adapts a handler that ignores the answer; it receives only the data.
    /// </summary>
    public void SetCallback(Action<object> result, object data)
    {
		this.SetCallback((b, o) => {
			result(o);
		}, data);
    }

    public void SetCallback(Action<bool, object> result, object data)
    {
        m_result = result;
        m_data = data;
    }

    public void OpenErrorWindow(string text)
    {
        OpenWindow(
            UIManager.GetLngInterface("Error"),
            text,
            UIManager.GetLngInterface("OK"), string.Empty, false);
    }

    public void OpenMessageWindow(string header, string text)
    {
        OpenWindow(
            header,
            text,
            UIManager.GetLngInterface("OK"), string.Empty, false);
    }

	public void OpenMessageWindow(string header, string text, string button)
	{
		OpenWindow(
			header,
			text,
			button, string.Empty, false);
	}

    public void OpenErrorWindow(string text, Action<object> result, object data = null)
    {
        SetCallback(result, data);
        OpenWindow(
            UIManager.GetLngInterface("Error"),
            text,
            UIManager.GetLngInterface("OK"), string.Empty, false);
    }

    public void OpenMessageWindow(string header, string text, Action<object> result, object data = null)
    {
        SetCallback(result, data);
        OpenWindow(
            header,
            text,
            UIManager.GetLngInterface("OK"), string.Empty, false);
    }

	public void OpenMessageWindow(string header, string text, string button, Action<object> result, object data)
	{
		SetCallback(result, data);
		OpenWindow(
			header,
			text,
			button, string.Empty, false);
	}

    public void OpenConfirmation(string text)
    {
        OpenWindow(
            UIManager.GetLngInterface("AreYouSure"),
            text,
            UIManager.GetLngInterface("Yes"),
            UIManager.GetLngInterface("No"), true);
    }

    public void OpenConfirmation(string header, string text)
    {
        OpenWindow(
            header,
            text,
            UIManager.GetLngInterface("Yes"),
            UIManager.GetLngInterface("No"), true);
    }

	public void OpenConfirmation(string header, string text, string buttonYes, string buttonNo)
	{
		OpenWindow(
			header,
			text,
			buttonYes,
			buttonNo, true);
	}

    public void OpenConfirmation(string text, Action<bool, object> result, object data)
    {
        SetCallback(result, data);
        OpenWindow(
            UIManager.GetLngInterface("AreYouSure"),
            text,
            UIManager.GetLngInterface("Yes"),
            UIManager.GetLngInterface("No"), true);
    }

    public void OpenConfirmation(string header, string text, Action<bool, object> result, object data)
    {
        SetCallback(result, data);
        OpenWindow(
            header,
            text,
            UIManager.GetLngInterface("Yes"),
            UIManager.GetLngInterface("No"), true);
    }

	public void OpenConfirmation(string header, string text, string buttonYes, string buttonNo, Action<bool, object> result, object data)
	{
		SetCallback(result, data);
		OpenWindow(
			header,
			text,
			buttonYes,
			buttonNo, true);
	}

    /// <summary>
    /// The OK button reuses the yes label, so single-button calls pass their button text as
    /// buttonYes. twoButtons chooses which set of buttons is visible.
    /// </summary>
    private void OpenWindow(string header, string text, string buttonYes, string buttonNo, bool twoButtons)
    {
        TxtHeader.text = header;
        TxtText.text = text;

        BtnOKText.text = buttonYes;

        BtnYesText.text = buttonYes;
        BtnNoText.text = buttonNo;

        BtnOK.SetActive(!twoButtons);

        BtnYes.SetActive(twoButtons);
        BtnNo.SetActive(twoButtons);

        m_window.Show();
    }
}
