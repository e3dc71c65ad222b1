/*
 * Base for named commands that check an adapter's input against a living and then act on it. Init
 * binds the living and the adapter, runs OnInit and then enables the command, so a subclass can
 * disable itself in OnEnabled. checkRequirement refuses while the command is disabled or cooling
 * down. executeCommand runs Command and, on success, starts a cooldown through the time manager,
 * which a timed call to resetCooldown later ends.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public abstract class BaseCommand {
    protected Living myLiving;
    protected BaseAdapter myAdapter;

    public Action<bool> OnExecutedCommand;
    public Action<float> OnStartCooldown;
    public Action OnEndCooldown;

    private float m_myCooldownTime;
    public float CooldownTime { get { return m_myCooldownTime; } }
    /// <summary>
    /// -1 means no cooldown is running; otherwise this holds the time manager's id for the timed
    /// call that ends the cooldown.
    /// </summary>
    private int m_cooldownId;

    public string MyName = "Unknown";

    private bool myEnabled;

    protected abstract bool Requirement();
    protected abstract bool Command();

    public BaseCommand(string name) {
        MyName = name;
        m_myCooldownTime = 0.0f;
        m_cooldownId = -1;
    }

    public void Init(Living living, BaseAdapter adapter) {
        myLiving = living;
        myAdapter = adapter;
		OnInit();
        setEnabled(true);
    }
	
	protected virtual void OnInit() {}

    public void Unload() {
        OnUnload();
    }
	
	protected virtual void OnUnload() {}

    public bool checkRequirement() {
        if(!myEnabled || IsCoolingdown()) { return false; }
        return Requirement();
    }

    public void setCooldown(float time) {
        // Negative times count as zero. Only a running cooldown is reset to the new time.
        if(time < 0.0f) {
            time = 0.0f;
        }
        m_myCooldownTime = time;
        if(IsCoolingdown()) { raiseCooldown(); }
    }

    public bool IsCoolingdown() {
        return m_cooldownId >= 0;
    }

    private void resetCooldown() {
        if(m_cooldownId >= 0) {
            BaseManager<SGTimeManager>.Instance.remTimedCall(m_cooldownId);
            m_cooldownId = -1;
            if(OnEndCooldown != null) { OnEndCooldown(); }
        }
    }

    public void setEnabled(bool b) {
        // The hooks fire only on a real change. OnEnabled runs after the flag is set, so a hook
        // may call setEnabled(false) again.
        if (myEnabled != b) {
			myEnabled = b;
            if (myEnabled) {
                OnEnabled();
            } else {
                OnDisabled();
            }
        }
    }
	
	protected virtual void OnEnabled() {}
	
	protected virtual void OnDisabled() {}

    /// <summary>
    /// Does not call checkRequirement itself. A false result from Command skips the cooldown but is
    /// still reported to OnExecutedCommand.
    /// </summary>
    public virtual void executeCommand() {
        //there can be additional requirements - bit late but necessary
        bool result = Command();
        if(result) { raiseCooldown(); }
        if(OnExecutedCommand != null) { OnExecutedCommand(result); }
    }

    private void raiseCooldown() {
        // A cooldown time of 0 never starts a cooldown.
        if(m_myCooldownTime > 0.0f) {
            if(!IsCoolingdown()) { //let it run out
                m_cooldownId = BaseManager<SGTimeManager>.Instance.addTimedCall(resetCooldown, m_myCooldownTime, false);
                if(OnStartCooldown != null) { OnStartCooldown(m_myCooldownTime); }
            } else { //in that case the command should have not caused a cooldown restart
                BaseManager<SGTimeManager>.Instance.setTimedCall(m_cooldownId, m_myCooldownTime);
            }
        }
    }
}

[Factory]
public class CommandFactory : BaseFactory<CommandFactory, BaseCommand> {
}
