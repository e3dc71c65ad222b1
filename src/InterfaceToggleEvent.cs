using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Raised when a UI window is shown or hidden; IsShowing is true when it is shown.
/// </summary>
public class InterfaceToggleEvent : BaseEvent
{
    public UIWindowID WindowID;
    public bool IsShowing;

    /// <summary>
    /// Creates an InterfaceToggleEvent.
    /// 
    /// This target entity is the entity associated with the interface!
    /// </summary>
    /// <param name="windowID">This window id.</param>
    public InterfaceToggleEvent(UIWindowID windowID, bool show)
    {
        WindowID = windowID;
        IsShowing = show;
    }
}
