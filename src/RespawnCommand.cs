/*
 * Respawns a dead player after the interact input has been held for more than one second; for any
 * other living the command disables itself when enabled.
 */
using UnityEngine;

[FactoryObject("Respawn")]
public class RespawnCommand : BaseCommand {
    private IRespawnable m_Respawnable;

    public RespawnCommand(string name)
        : base(name)
    {
    }
    protected override void OnInit() {
        m_Respawnable = myLiving as Player;    
    }

    protected override void OnEnabled() {
		if(m_Respawnable == null) {
			setEnabled(false);
		}
    }

    protected override bool Requirement() {
        if (m_Respawnable == null || !m_Respawnable.IsDead) { return false; }
        bool result = myAdapter.checkInput(AdapterNames.ACTION_INTERACT, true);
		if(result) {
			holdDownTime += BaseManager<SGTimeManager>.Instance.DeltaTime;
		} else {
			holdDownTime = 0.0f;
		}
		return holdDownTime > 1.0f;
    }

	private float holdDownTime;
	
    protected override bool Command()
    {
		// Starting from -5 means another respawn needs six seconds of holding, unless releasing
		// the input first resets the count to 0.
		holdDownTime = -5.0f;
		m_Respawnable.Respawn();
        return true;
    }
}
