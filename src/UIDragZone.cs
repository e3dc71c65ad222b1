/*
 * Adds up pointer drag movement, scaled per axis by SpeedX and SpeedY, into DragValue, and raises
 * OnDragChanged after each drag event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDragZone : MonoBehaviour, IDragHandler
{
    public System.EventHandler OnDragChanged;

    public float SpeedX;
    public float SpeedY;

    private Vector2 m_dragValue;
    public Vector2 DragValue
    {
        get
        {
            return m_dragValue;
        }
        set
        {
            m_dragValue = value;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        float newX = eventData.delta.x * SpeedX;
        float newY = eventData.delta.y * SpeedY;
        // For example, a delta of (10, -4) with speeds 0.5 and 1 adds (5, -4).
        m_dragValue = new Vector2(m_dragValue.x + newX, m_dragValue.y + newY);

        if(OnDragChanged != null)
        {
            OnDragChanged(this, null);
        }
    }
}
