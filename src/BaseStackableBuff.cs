/*
 * A buff whose strength is a stack count, kept as a list of registers that each hold a stack
 * amount and its own countdown. OnUpdate expires registers. The current stack count is always
 * rebuilt as their sum, and the buff's remaining time as the longest register duration. Every
 * change is then sent through sendStackUpdate, which notifies a remote player over the network,
 * calls the subclass hook and raises OnStacksChanged. Tick and destroy-tick hooks are sealed
 * empty, and the activate, deactivate and init hooks are sealed and forwarded to
 * stackable-specific virtuals.
 */
using System;
using UnityEngine;

public abstract class BaseStackableBuff : BaseBuff
{
    public EventHandler OnStacksChanged;

    public BaseStackableBuff(string name, int id) : base(name, id ) {
        m_myStackRegister = new System.Collections.Generic.List<StackRegister>();
    }

    public virtual int MaxStacks {
        get { return 50; }
    }
    public int CurrentStacks { get; private set; }
    public void setStacks(int stacks) {
        // Caps at MaxStacks but leaves the registers untouched. The next recalculateStacks
        // overwrites the value with the register sum.
        CurrentStacks = Mathf.Min(MaxStacks, stacks);
    }

    private class StackRegister
    {
        public float Duration;
        public int StackAmount;

        public StackRegister(float duration, int stacks) {
            Duration = duration;
            StackAmount = stacks;
        }
    }
    private System.Collections.Generic.List<StackRegister> m_myStackRegister;

    private Player m_myPlayer;

    public sealed override bool IsLocalBuff {
        get {
            return false;
        }
    }

    protected sealed override void OnTick() {
    }

    protected sealed override void OnDestroyTick(float remTime) {
    }

    protected sealed override void OnActivateEffect() {
        m_myPlayer = myLiving as Player;
        OnActivateStackableEffect();
    }
    protected virtual void OnActivateStackableEffect() {
    }

    protected sealed override void OnDeactivateEffect() {
        OnDeactivateStackableEffect();
    }
    protected virtual void OnDeactivateStackableEffect() {
    }

    protected sealed override bool OnInit(SerializableDataHolder parameter) {
        SerializableDataHolder.DependentFloat value = parameter.getNextDFloat();
        if (value == null) {
            return false;
        }
        // The second DFloat is the initial stack amount, truncated to an int and capped. For
        // example, 63.7 gives 50 with the default cap.
        int stackAmount = Mathf.Min(MaxStacks, (int)value.FinalValue);

        if (!OnStackableInit(parameter)) {
            return false;
        }

        m_myStackRegister.Add(new StackRegister(Duration, stackAmount));
        CurrentStacks = stackAmount;
        return true;
    }
    protected virtual bool OnStackableInit(SerializableDataHolder parameter) {
        return true;
    }

    protected sealed override void OnUpdate() {
        bool stackCountChanged = false;
        for (int i = 0; i < m_myStackRegister.Count; i++) {
            m_myStackRegister[i].Duration -= BaseManager<SGTimeManager>.Instance.DeltaTime;
            if (m_myStackRegister[i].Duration < 0) {
                // Decrementing i after RemoveAt keeps the loop from skipping the element that
                // shifted into this slot.
                m_myStackRegister.RemoveAt(i--);
                stackCountChanged = true;
            }
        }
        if (stackCountChanged) {
            recalculateStacks();
            sendStackUpdate();
        }
    }

    private void sendStackUpdate() {
        // Sends only when running as server, for a Player target, and when that player is not the
        // local one. The local player sees the change directly through OnStacksChanged.
        if (m_myPlayer != null && GameVars.Session.IsServer && EntityManager.getCurrentPlayer() != m_myPlayer) {
            var ev = EventBuffChangedStacks.Create(GameVars.Session.getConnectionFromPlayer(m_myPlayer), Bolt.ReliabilityModes.ReliableOrdered);
            ev.BuffID = ID;
            ev.Duration = Duration;
            ev.RemTime = RemainingTime;
            ev.Stacks = CurrentStacks;
            ev.Send();
        }

        OnStackUpdate();
        if (OnStacksChanged != null) {
            OnStacksChanged(this, null);
        }
    }
    protected virtual void OnStackUpdate() {

    }

    public void AddStacks(float duration, int stacks) {
        // Overflow is removed from the shortest-lived registers first. For example, with a cap of
        // 50, registers (2s, 2) and (5s, 46), and 5 new stacks: 3 must go, so the first register
        // is dropped (1 still to go) and the second drops to 45. Adding the new 5 gives 50.
        if (this.CurrentStacks + stacks > MaxStacks) {
            remStacks(CurrentStacks + stacks - MaxStacks);
        }
        m_myStackRegister.Add(new StackRegister(duration, stacks));
        recalculateStacks();
        sendStackUpdate();
    }
    private void remStacks(int stacks) {
        m_myStackRegister.Sort((x, y) => x.Duration.CompareTo(y.Duration));

        // Stops early when fewer stacks are registered than the amount to remove.
        while (stacks > 0 && m_myStackRegister.Count > 0) {
            if (m_myStackRegister[0].StackAmount > stacks) {
                m_myStackRegister[0].StackAmount -= stacks;
                stacks = 0;
            } else {
                stacks -= m_myStackRegister[0].StackAmount;
                m_myStackRegister.RemoveAt(0);
            }
        }
    }

    private void recalculateStacks() {
        float duration = 0;
        int stackCount = 0;
        foreach (var stackRegister in m_myStackRegister) {
            stackCount += stackRegister.StackAmount;
            // The longest register decides the remaining time. setRemainingTime may then raise
            // Duration to match.
            if (duration < stackRegister.Duration) {
                duration = stackRegister.Duration;
            }
        }
        CurrentStacks = stackCount;
        setRemainingTime(duration);
    }

    public override string getSkillTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "Add" + Name + ".DescSelf" : "Add" + Name + ".Desc"), Duration, CurrentStacks);
    }
    public override string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills(Name + ".Desc"));
    }
}
