/*
 * Raises OnDoubleClick, with this component as sender and null args, when a click on this object
 * reports a click count of exactly two.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class DoubleClickEvent : MonoBehaviour, IPointerClickHandler
{
    public EventHandler OnDoubleClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 2 && OnDoubleClick != null)
        {
            OnDoubleClick(this, null);
        }
    }
}
