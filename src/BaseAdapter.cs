/*
 * Collects one update's worth of named input for commands to query. UpdateAdapter wipes the
 * previous update's state and lets the subclass refill it through setInput and setAxis, so a key
 * stays set only until the next UpdateAdapter call. While Active is false, every query reads as
 * idle.
 */
using System.Collections.Generic;

using UnityEngine;

public abstract class BaseAdapter : MonoBehaviour {
    private bool m_active;

    private List<string> m_inputDown;
    private List<string> m_inputPressed;
    private Dictionary<string, float> m_axis;

    public BaseAdapter()
    {
        m_inputDown = new List<string>();
        m_inputPressed = new List<string>();
        m_axis = new Dictionary<string, float>();        
    }

    public bool Active
    {
        get { return m_active; }
        set { m_active = value; }
    }

    public void UpdateAdapter()
    {
        m_inputDown.Clear();
        m_inputPressed.Clear();
        m_axis.Clear();
        OnUpdateAdapter();
    }

    protected virtual void OnUpdateAdapter()
    {

    }

    /// <summary>
    /// With canHolddown true, a key that is merely held this update counts; with false, only the
    /// update in which it went down counts.
    /// </summary>
    public bool checkInput(string key, bool canHolddown) {
        if(!m_active) { return false; }
        if (canHolddown) {
            return m_inputPressed.Contains(key);
        }
        return m_inputDown.Contains(key);
    }
    
    public float checkAxis(string axiskey, string poskey, string negkey) {
        if(!m_active) { return 0.0f; }
		float axis;
        // A recorded axis takes priority over buttons. Otherwise the positive key gives 1 and wins
        // when both keys are held, and with neither key the result is the 0 that the failed
        // TryGetValue left in axis.
        if(m_axis.TryGetValue(axiskey, out axis)) {
			return axis;
		}
		// no axis directly found, try to create an input from buttons
		if(m_inputPressed.Contains(poskey)) {
			return 1.0f;
		} else if(m_inputPressed.Contains(negkey)) {
			return -1.0f;
		}
		return axis;
    }

    protected void setInput(string key, bool down, bool pressed) {
        //no event
        if (down) {
            if(!m_inputDown.Contains(key)) {
                m_inputDown.Add(key);
            }
        }

        if (pressed) {
            if(!m_inputPressed.Contains(key)) {
                m_inputPressed.Add(key);
            }
        }
    }

    protected void setAxis(string key, float val) {
		// Zero readings are dropped, so an idle stick never hides button input, and any nonzero
		// value also marks the key as pressed. When two sources report, the larger value stays:
		// 0.3 then 0.8 keeps 0.8, and -1 then 0.5 keeps 0.5.
		if(val == 0.0f) { return; }
		setInput(key, false, true);
		float axis;
		if(m_axis.TryGetValue(key, out axis)) {
			//earlier axis can overwrite the new one if its bigger
			m_axis[key] = Mathf.Max(axis, val);
		} else {
			m_axis.Add(key, val);
		}
        //no event, just do it!        
    }
}
