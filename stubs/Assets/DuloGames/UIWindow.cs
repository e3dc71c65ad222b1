// Stand-in for the DuloGames UI kit asset (UIWindow; global namespace, as the game's files use it without importing UnityEngine.UI): a window that keeps its shown/hidden state; no fading.
// Like the game's own copy of the kit (its UIWindowID holds the game's windows), a change of state is raised as an
// InterfaceToggleEvent on the local player, which the window tutorials listen for.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWindow : UIBehaviour
{
    public enum VisualState { Shown, Hidden }

    public UIWindowID ID = UIWindowID.None;
    // Raised on each change of state (window, new state, instant); the scene wires handlers such as IngameMenuScreen.CharacterWindow.
    public event Action<UIWindow, VisualState, bool> onTransitionComplete;

    VisualState m_CurrentVisualState = VisualState.Hidden;

    public bool IsOpen { get { return m_CurrentVisualState == VisualState.Shown; } }

    public void Show() { SetState(VisualState.Shown); }
    public void Hide() { SetState(VisualState.Hidden); }
    public void Toggle() { SetState(IsOpen ? VisualState.Hidden : VisualState.Shown); }

    void SetState(VisualState state)
    {
        if (m_CurrentVisualState == state) return;
        m_CurrentVisualState = state;
        if (onTransitionComplete != null) onTransitionComplete(this, state, true);
        Player player = EntityManager.getCurrentPlayer();
        if (player != null)
            EventManager.Instance.raiseEvent(player, EventManager.EConditionType.Post, EventManager.EEventType.InterfaceToggleEvent, new InterfaceToggleEvent(ID, state == VisualState.Shown));
    }
}
