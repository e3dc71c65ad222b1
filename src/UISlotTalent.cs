using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

// This mono behaviour will be added over code onto each slot of the talent window talent list.
public class UISlotTalent : UISlotBase
{
    public GameObject DownArrow;
	public GameObject SkillpointContainer;
    public Text SkillPointsText;

    /// <summary>
    /// Talents can be dragged out as copies but accept no drops.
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
