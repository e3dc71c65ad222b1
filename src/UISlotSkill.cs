// This mono behaviour will be added over code onto each slot of the currentskills window.
public class UISlotSkill : UISlotBase
{
    /// <summary>
    /// Dragging leaves a copy, so the skill stays in its list.
    /// </summary>
    protected override bool DragEnabled { get { return true; } }

    protected override bool DropEnabled { get { return false; } }

    protected override bool CopyWhenDragged { get { return true; } }

    protected override bool HasGenericClickAction
    {
        get
        {
            return false;
        }
    }
}
