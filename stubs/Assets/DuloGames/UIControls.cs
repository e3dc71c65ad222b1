// Stand-in for the DuloGames UI kit asset (global namespace, as the game's files use it): UIButtonExtended, UITab, UICharacterSelect_Unit, UISelectField, UIDragObject, UIUtility.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonExtended : Button { }

public class UITab : Toggle { }

public class UICharacterSelect_Unit : Toggle
{
    public int CharacterID;
}

public class UISelectField : Selectable
{
    [Serializable] public class ChangeEvent : UnityEvent<int, string> { }

    public List<string> options = new List<string>();
    public ChangeEvent onChange = new ChangeEvent();
    public string value;
    int m_SelectedIndex = -1;

    public void SelectOptionByIndex(int index)
    {
        if (index < 0 || index >= options.Count || index == m_SelectedIndex) return;
        m_SelectedIndex = index;
        value = options[index];
        onChange.Invoke(index, value);
    }

    // Re-reads the shown text from the options (after their labels were changed).
    public void updateOptionList()
    {
        value = m_SelectedIndex >= 0 && m_SelectedIndex < options.Count ? options[m_SelectedIndex] : null;
    }
}

public class UIDragObject : UIBehaviour, IDragHandler, IEndDragHandler
{
    [Serializable] public class DragEvent : UnityEvent<BaseEventData> { }

    public RectTransform target;
    public DragEvent onEndDrag = new DragEvent();

    public void OnDrag(PointerEventData eventData)
    {
        if (target != null) target.anchoredPosition += eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag.Invoke(eventData);
    }
}

public static class UIUtility
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        T comp = go.GetComponent<T>();
        for (Transform t = go.transform.parent; comp == null && t != null; t = t.parent)
            comp = t.gameObject.GetComponent<T>();
        return comp;
    }
}
