/*
 * Base class for timed status effects on a Living. Init reads the duration and any subclass
 * parameters from a SerializableDataHolder. SetParent attaches the buff to a target, or moves it,
 * and fires the activate and deactivate hooks. Update is called each frame; it counts down the
 * remaining time in in-game delta time and drives optional periodic ticks. When the remaining time
 * drops below zero, Update runs the destroy hooks once and then does nothing further. Subclasses
 * hook in through the protected On* virtuals and adjust timing through SetTickTime, AddDuration
 * and AddTickTimes.
 */
using System;
using UnityEngine;

public abstract class BaseBuff
{
    /// <summary>
    /// Shared by every buff instance. Each constructor takes the current value as its UniqueBuffID
    /// and then increments it, so IDs follow construction order.
    /// </summary>
    static int m_buffId;
    public int UniqueBuffID { get; private set; }

    public EventHandler OnDurationChanged;

    public int ID { get; private set; }
    public string Name { get; private set; }
    public virtual string IconID { get { return "Buff" + Name; } }
    public virtual bool IsLocalBuff { get { return false; } }
    public virtual bool IsHidden { get { return false; } }
    public virtual bool IsPositive { get { return true; } }
    public virtual bool IsUniqueBuff { get { return false; } }

    public float Duration { get; private set; }
    public void setDuration(float duration, float remTime) {
        Duration = duration;
        m_remainingTime = remTime;
        if (OnDurationChanged != null) {
            OnDurationChanged(this, null);
        }
    }
    public void setRemainingTime(float remTime) {
        // A remaining time longer than the current duration widens Duration, so RemainingTime
        // never exceeds it after this call.
        if (Duration < remTime) {
            Duration = remTime;
        }
        m_remainingTime = remTime;
        if (OnDurationChanged != null) {
            OnDurationChanged(this, null);
        }
    }
    private float m_remainingTime;
    public float RemainingTime { get { return m_remainingTime; } }
    /// <summary>
    /// Exactly zero does not count as finished. CancelBuff relies on the next Update pushing the
    /// value below zero.
    /// </summary>
    public bool Finished { get {return RemainingTime < 0; } }

    public BaseBuff(string name, int id) {
        Name = name;
        ID = id;

        UniqueBuffID = m_buffId++;
    }


    protected LivingSkill mySkill;
    protected BaseSkillFunction mySkillFunction;
    protected Living myLiving;
    protected ushort myLevel;

    public void Init(LivingSkill skill, BaseSkillFunction skillFunction, ushort level, SerializableDataHolder parameter) {
        mySkill = skill;
        mySkillFunction = skillFunction;
        myLevel = level;

        parameter.setValues(myLevel);

        // The first DFloat after setValues is always the duration, and OnInit overrides read their
        // own parameters after it. If OnInit returns false, the remaining time is left as it was.
        Duration = parameter.getNextDFloat().FinalValue;
        if (!OnInit(parameter)) {
            return;
        }
        m_remainingTime = Duration;
    }

    public void SetParent(Living target) {
        // Deactivates on the old target before switching. Moving a buff or passing null therefore
        // never leaves its effect applied twice.
        if (myLiving != null) {
            OnDeactivateEffect();
        }

        myLiving = target;

        if (myLiving != null) {
            OnActivateEffect();
        }
    }

    protected virtual bool OnInit(SerializableDataHolder parameter) {
        return true;
    }

    protected virtual void OnActivateEffect() {

    }

    protected virtual void OnDeactivateEffect() {

    }

    private float m_TicksTime = 0f;
    private float m_tickTime = 0f;
    protected float myTickTime { get { return m_TicksTime; } }
    public void Update() {
        if (m_remainingTime >= 0 && myLiving != null) {
            OnUpdate();

            // A tick period of zero disables ticking. At most one tick fires per call, and any
            // overshoot carries over. For example, with period 1 and countdown 0.2, a delta of 0.5
            // gives -0.3, fires a tick, and leaves 0.7.
            if (m_TicksTime > 0) {
                m_tickTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (m_tickTime <= 0) {
                    OnTick();
                    m_tickTime += m_TicksTime;
                }
            }

            m_remainingTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
            if (m_remainingTime < 0) {
                // Passes the time elapsed since the last tick. For example, period 1 with 0.3 left
                // on the countdown reports 0.7.
                OnDestroyTick(m_TicksTime - m_tickTime);
                Destroy();
                return;
            }
        }

    }

    protected virtual void OnUpdate() { }
    protected virtual void OnTick() { }
    protected virtual void OnDestroyTick(float remTime) { }

    private void Destroy() {
        OnDeactivateEffect();
        OnDestroy();
    }
    protected virtual void OnDestroy() {

    }

    protected void SetTickTime(float time, bool startWithTick) {
        m_TicksTime = time;
        // With startWithTick, the countdown starts at zero, so the next Update ticks at once.
        // Otherwise the first tick comes one full period later.
        m_tickTime = startWithTick ? 0 : m_TicksTime;
    }

    protected void AddDuration(float time) {
        m_remainingTime += time;
    }

    protected void AddTickTimes(float ticks) {
        // Extends by whole tick periods: 2 ticks at 1.5 seconds adds 3 seconds.
        m_remainingTime += ticks * m_TicksTime;
    }

    public void CancelBuff() {
        m_remainingTime = 0;
    }

    public virtual string getSkillTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills(mySkillFunction.IsTargetingMyself ? "Add" + Name + ".DescSelf" : "Add" + Name + ".Desc"), Duration);
    }
    public virtual string getTooltipHeader() {
        return CUtils.Format(UIManager.GetLngSkills(Name + ".Name"));
    }
    public virtual string getTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills(Name + ".Desc"), Duration);
    }


    public virtual BuffDataToken SerializeBuffData() {
        return null;
    }
    public virtual void DeserializeBuffData(BuffDataToken token) {
    }
}
