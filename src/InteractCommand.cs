/*
 * Interact command for players only; for any other living it disables itself when enabled. Each
 * key press either presses the talking window's button, which counts as failure so no cooldown
 * starts, or makes the player interact.
 */
using UnityEngine;

[FactoryObject("Interact")]
public class InteractCommand : BaseCommand
{
    private Player m_myPlayer;
    
    public InteractCommand(string name) : base(name)
    {
    }

    protected override void OnInit()
    {
        m_myPlayer = myLiving as Player;
    }

    protected override void OnEnabled()
    {
        if (m_myPlayer == null)
        {
            setEnabled(false);
        }
    }

    protected override bool Requirement()
    {
        if (myLiving.IsFreezed) { return false; }
        return myAdapter.checkInput(AdapterNames.ACTION_INTERACT, false);
    }
    



    protected override bool Command()
    {
		if(WindowTalking.Instance.IsShowing) {
			WindowTalking.Instance.PressButton();
			return false;
		} else {
        	m_myPlayer.InputInteract();
			return true;
		}
    }
}
