/*
 * Wires the UIButtonExtended on this object to show or hide all UIPositionSaver markers, according
 * to Show. The button is interactable only if the session is in game when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterfaceMoveToggleButton : MonoBehaviour
{
    public bool Show = false;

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
        m_myButton.interactable = GameVars.Session.IsIngame;
        m_myButton.onClick.AddListener(ButtonClicked);
    }

    private void ButtonClicked()
    {
        UIPositionSaver.ShowAllMarkers(Show);
    }
}
