/*
 * Lets a UI element react to a key combination through the player's hotkey registry. OnAwake
 * builds the hotkey record with UpdateHotkey as its callback and fills it from the inspector
 * fields when UseData is set. OnInit and OnDeinit register and unregister that record with the
 * player. A trigger raises the C# event first, then the UnityEvent.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

public class UIConnectWithHotkey : UIAutoFill {

    public bool UseData;

    public KeyCode KeyCode;

    public InputAdapter.EHotkeyModifier Modifier;

    public bool CallWhenCursorIsVisible;

    public UnityEvent OnHotkeyEvent = new UnityEvent();

    public EventHandler OnHotkey;

    protected InputAdapter.Hotkey2Event myHotkeyEvent;

    public override void OnAwake() {

        myHotkeyEvent = new InputAdapter.Hotkey2Event() { Call = UpdateHotkey };

        // Without UseData the key stays unset until SetHotkey is called.
        if(UseData) {
            SetHotkey(KeyCode, Modifier, CallWhenCursorIsVisible);
        }

    }

    public override void OnInit() {
        myPlayer.registerHotkeyEvent(myHotkeyEvent);
    }

    public override void OnDeinit() {
        myPlayer.unregisterHotkeyEvent(myHotkeyEvent);
    }

    public void SetHotkey(KeyCode keyCode, InputAdapter.EHotkeyModifier modifier, bool callWhenCursorIsVisible) {

        myHotkeyEvent.canCallWhenCursorIsVisible = callWhenCursorIsVisible;
        myHotkeyEvent.KeyCode = keyCode;
        myHotkeyEvent.Modifier = modifier;
    }

    public void UpdateHotkey() {

        if(OnHotkey != null) {
            OnHotkey.Invoke(this, null);
        }

        OnHotkeyEvent.Invoke();
    }
}
