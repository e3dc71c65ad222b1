/*
 * Asks the player for a number through UINumberInput and reports it once, with the caller's data
 * object, to the stored callback.
 */
using System;
using UnityEngine;

public class WindowNumberRequest : MonoBehaviour
{
    public static WindowNumberRequest Instance;

    public bool IsShowing { get { return m_window.IsOpen; } }

    public UINumberInput NumberInput;

    private UIWindow m_window;

    private Action<int, object> m_result;
    private object m_data;

    private void Awake()
    {
        Instance = this;

        m_window = GetComponent<UIWindow>();
    }

    public void ClickOK()
    {
        m_window.Hide();
        if (m_result != null)
        {
			m_result(NumberInput.Value, m_data);
        }
        m_result = null;
        m_data = null;
    }

    public void ClickCancel()
    {
        m_window.Hide();
        if (m_result != null)
        {
			// Cancel reports -1 so callers can tell it apart from an entered value.
			m_result(-1, m_data);
        }
        m_result = null;
        m_data = null;
    }

	/// <summary>
	/// Passes min, max, value and pricePerUnit straight to NumberInput.Init before the window
	/// shows.
	/// </summary>
	public void OpenWindow(Action<int, object> result, object data, int min, int max, int value, int pricePerUnit)
	{
		m_result = result;
		m_data = data;
		NumberInput.Init(min, max, value, pricePerUnit);
		m_window.Show();
	}
}
