/*
 * Turns Unity input into named adapter actions once per adapter update. Mapping lists filled
 * through addAction tie key codes, axes, buttons and mouse buttons to action names, which are
 * written with setInput and setAxis; hotkeys skip that store and call their delegate directly.
 * While the chat or number request window is showing, nothing is collected, and because the base
 * clears all input first, every action then reads as idle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Debug = UnityEngine.Debug;

public class InputAdapter : BaseAdapter {
	
	public InputAdapter() {
		m_KeyCodes = new List<KeyCodes2Action>();
		m_Axes = new List<Axis2Action>();
		m_Buttons = new List<Buttons2Action>();
		m_MouseButtons = new List<MouseButtons2Action>();
		m_HotkeyList = new List<Hotkey2Event>();
	}
	
	//no type checks here :\
	public void addAction(KeyCodes2Action kc2a) {
		m_KeyCodes.Add(kc2a);
	}
	
	public void addAction(Axis2Action a2a) {
		m_Axes.Add(a2a);
	}
	
	public void addAction(Buttons2Action b2a) {
		m_Buttons.Add(b2a);
	}
	
	public void addAction(MouseButtons2Action mb2a) {
		m_MouseButtons.Add(mb2a);
	}
	
	public void registerHotkey(Hotkey2Event h2e) {
		m_HotkeyList.Add(h2e);
	}
	
	/// <summary>
	/// Removes the first occurrence of this exact object, so an object registered twice needs two
	/// calls.
	/// </summary>
	public void unregisterHotkey(Hotkey2Event h2e) {
		m_HotkeyList.Remove(h2e);
	}
	
	protected override void OnUpdateAdapter() {
		//dont collect input when chat is showing
		if((WindowChat.Instance != null && WindowChat.Instance.IsShowing) || (WindowNumberRequest.Instance != null && WindowNumberRequest.Instance.IsShowing)) {
			return;
		}
		//KeyCode
		for(int i = 0; i < m_KeyCodes.Count; ++i) {
			bool down = false;
			bool pressed = false;
			for(int j = 0; j < m_KeyCodes[i].KeyCodes.Length; ++j) {
				if(down && pressed) { break; }
				if(!down && Input.GetKeyDown(m_KeyCodes[i].KeyCodes[j])) {
					down = true;
				}
				if(!pressed && Input.GetKey(m_KeyCodes[i].KeyCodes[j])) {
					pressed = true;
				}
			}
			// This is called even when both flags are false, in which case setInput records
			// nothing.
			setInput(m_KeyCodes[i].Action, down, pressed);
		}
		
		//Axis
		for(int i = 0; i < m_Axes.Count; ++i) {
			//just use buttons when cursor is visible!
			if(Cursor.visible && m_Axes[i].IsMouse) {
				continue;
			}
			setAxis(m_Axes[i].Action, Input.GetAxis(m_Axes[i].Axis));
		}
		
		//Buttons ^^
		for(int i = 0; i < m_Buttons.Count; ++i) {
			bool down = false;
			bool pressed = false;
			for(int j = 0; j < m_Buttons[i].Buttons.Length; ++j) {
				if(down && pressed) { break; }
				if(!down && Input.GetButtonDown(m_Buttons[i].Buttons[j])) {
					down = true;
				}
				if(!pressed && Input.GetButton(m_Buttons[i].Buttons[j])) {
					pressed = true;
				}
			}
			setInput(m_Buttons[i].Action, down, pressed);
		}
		
		//MouseButtons
		if(!Cursor.visible) {
			for(int i = 0; i < m_MouseButtons.Count; ++i) {
				bool down = false;
				bool pressed = false;
				for(int j = 0; j < m_MouseButtons[i].MouseButtons.Length; ++j) {
					if(down && pressed) { break; }
					if(!down && Input.GetMouseButtonDown(m_MouseButtons[i].MouseButtons[j])) {
						down = true;
					}
					if(!pressed && Input.GetMouseButton(m_MouseButtons[i].MouseButtons[j])) {
						pressed = true;
					}
				}
				setInput(m_MouseButtons[i].Action, down, pressed);
			}
		}
		
		for(int i = 0; i < m_HotkeyList.Count; ++i) {
			if((!m_HotkeyList[i].canCallWhenCursorIsVisible && Cursor.visible) || m_HotkeyList[i].KeyCode == KeyCode.None || m_HotkeyList[i].Call == null) {
				continue;
			}
			bool hasCtrl = Input.GetKey(KeyCode.LeftControl);
			bool hasAlt = Input.GetKey(KeyCode.LeftAlt);
			// Modifiers must match exactly, and only the left Ctrl and Alt keys count: a Ctrl
			// hotkey does not fire while Alt is also held, and right Ctrl is ignored.
			if(Input.GetKeyDown(m_HotkeyList[i].KeyCode) 
				&& ((m_HotkeyList[i].Modifier == EHotkeyModifier.None && !hasCtrl && !hasAlt) 
			    || (m_HotkeyList[i].Modifier == EHotkeyModifier.Alt && !hasCtrl && hasAlt) 
			    || (m_HotkeyList[i].Modifier == EHotkeyModifier.Ctrl && hasCtrl && !hasAlt) 
			    || (m_HotkeyList[i].Modifier == EHotkeyModifier.CtrlAlt && hasCtrl && hasAlt))) {
				m_HotkeyList[i].Call();
			}
		}
	}
	
	public class KeyCodes2Action {
		public KeyCode[] KeyCodes;
		public string Action;
	}
	
	public class Axis2Action {
		public string Axis;
		public string Action;
		/// <summary>
		/// Marks a mouse axis, which is ignored while the cursor is visible.
		/// </summary>
		public bool IsMouse;
	}
	
	public class Buttons2Action {
		public string[] Buttons;
		public string Action;
	}
	
	public class MouseButtons2Action {
		/// <summary>
		/// Unity mouse button indices passed to Input.GetMouseButton.
		/// </summary>
		public int[] MouseButtons;
		public string Action;
	}
	
	/// <summary>
	/// canCallWhenCursorIsVisible defaults to false, so a hotkey is ignored while the cursor is
	/// visible unless it opts in.
	/// </summary>
	public class Hotkey2Event {
		public EHotkeyModifier Modifier;
		public KeyCode KeyCode;
		public Action Call;
		public bool canCallWhenCursorIsVisible = false;
	}
	
	public enum EHotkeyModifier {
		None,
		Ctrl,
		Alt,
		CtrlAlt
	}
	
	List<KeyCodes2Action> m_KeyCodes;
	List<Axis2Action>	m_Axes;
	List<Buttons2Action>	m_Buttons;
	List<MouseButtons2Action>	m_MouseButtons;
	
	List<Hotkey2Event>	m_HotkeyList;
}
