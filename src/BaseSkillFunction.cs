/*
 * Base class for one effect of a skill. It is configured either through its constructor and the
 * chainable set* methods, or from a MemoryStream in the same field order that Serialize writes.
 * StartEffect stores the targeting helper and level, then runs launchEffect either immediately or
 * after a delay through the time manager. launchEffect filters the targets by class and by the
 * skill's MaxTargets, calling OnPreApply, then OnApplyTo for each kept target, then OnPostApply.
 * Subclasses supply the actual behaviour and can scale it by level with calcValue.
 */
using System.IO;

public abstract class BaseSkillFunction : ISerializable
{
    protected TargetingHelper.ETarget myTargetType;
    public enum ESkillTargetClasses : int {
        All,
        LivingsOnly,
        PlayersOnly,
        MobsOnly,
        WorldObjectsOnly,
    }
    protected ESkillTargetClasses myTargetClasses;
    /// <summary>
    /// True if the skill-effect has to be on enemies
    /// </summary>
    protected bool myTargetIsEnemy;

    /// <summary>
    /// The skill this skillfunction belongs to
    /// </summary>
    protected LivingSkill mySkill;
    protected TargetingHelper myTargetingHelper;

    private byte m_subSkillID = 0;
    public byte SubSkillID { get { return m_subSkillID; } }
    private float m_delay = 0;
    private bool m_showTooltip = true;
    public bool IsTooltipVisible { get { return m_showTooltip; } }

    protected float myValueBase;
    protected float myValueFactor;

    protected ushort myLevel;
  

    /// <summary>
    /// myTargetClasses is not set here, so it keeps its default of All, the first enum member.
    /// </summary>
    public BaseSkillFunction(TargetingHelper.ETarget targetType, bool targetIsEnemy, float valueBase, float valueFactor) {
        myTargetType= targetType;
        myTargetIsEnemy = targetIsEnemy;

        myValueBase = valueBase;
        myValueFactor = valueFactor;
    }

    public BaseSkillFunction(MemoryStream ms) {
        // Field order must match Serialize exactly. Any reordering on one side misreads every
        // later field.
        myTargetType = (TargetingHelper.ETarget)CUtils.ReadFromStreamInt(ms);
        myTargetClasses = (ESkillTargetClasses)CUtils.ReadFromStreamInt(ms);
        myTargetIsEnemy = CUtils.ReadFromStreamBool(ms);
        myValueBase = CUtils.ReadFromStreamFloat(ms);
        myValueFactor = CUtils.ReadFromStreamFloat(ms);
        m_subSkillID = CUtils.ReadFromStreamByte(ms);
        m_delay = CUtils.ReadFromStreamFloat(ms);
        m_showTooltip = CUtils.ReadFromStreamBool(ms);

    }

    public bool IsTargetingMyself {
        get {
            return myTargetType == TargetingHelper.ETarget.Self;
        }
    }

    public BaseSkillFunction setDelay(float time) {
        m_delay = time;
        return this;
    }
    public BaseSkillFunction setLevel(ushort level) {
        myLevel = level;
        return this;
    }
    public BaseSkillFunction setSubSkillID(byte id) {
        m_subSkillID = id;
        return this;
    }
    public BaseSkillFunction showToopltip(bool b) {
        m_showTooltip = b;
        return this;
    }
    public BaseSkillFunction setTargetClasses(ESkillTargetClasses targetClasses) {
        myTargetClasses = targetClasses;
        return this;
    }

    /// <summary>
    /// Tells the skill-effect, who owns it de facto. No reference or actions are done.
    /// </summary>
    public virtual void setParent(LivingSkill skill) {
        this.mySkill = skill;
    }

    public void StartEffect(TargetingHelper targetingHelper, ushort level) {
        this.myTargetingHelper = targetingHelper;
        this.myLevel = level;

        // A delay of zero or less applies within this call. A positive delay defers the whole
        // launch, including target collection, until the timed call fires.
        if (m_delay <= 0) {
            launchEffect();
            return;
        }

        BaseManager<SGTimeManager>.Instance.addTimedCall(launchEffect, m_delay, false);
    }

    private void launchEffect() {
        OnPreApply();

        int targetCount = 0;
        foreach (WorldEntity target in myTargetingHelper.getTargets(myTargetIsEnemy, myTargetType)) {
            if (target == null) {
                continue;
            }
            if (myTargetClasses == ESkillTargetClasses.LivingsOnly && !(target is Living)) {
                continue;
            }
            if (myTargetClasses == ESkillTargetClasses.PlayersOnly && !(target is Player)) {
                continue;
            }
            if (myTargetClasses == ESkillTargetClasses.MobsOnly && !(target is Mob)) {
                continue;
            }
            if (myTargetClasses == ESkillTargetClasses.WorldObjectsOnly && !(target is WorldObject)) {
                continue;
            }

            // Only targets that pass every filter are counted, and the count only runs when
            // MaxTargets is positive. With MaxTargets 2, the first two kept targets are applied
            // and the third stops the loop.
            if (mySkill.MaxTargets > 0) {
                if (targetCount++ >= mySkill.MaxTargets) {
                    break;
                }
            }

            OnApplyTo(target);
        }

        // Runs even when no target was applied.
        OnPostApply();
    }

    protected virtual void OnPreApply() { }
    protected virtual void OnPostApply() { }
    protected virtual void OnApplyTo(WorldEntity entity) { }

    public virtual string getTooltipLine() {
        return null;
    }

    protected virtual float calcValue() {
        return calcValueFor(myValueBase, myValueFactor);
    }
    protected virtual float calcValueFor(float baseVal, float factorVal) {
        // Linear in level: a base of 10 and factor of 2.5 at level 4 gives 20.
        return baseVal + factorVal * myLevel;
    }


    public virtual void Serialize(MemoryStream ms) {
        CUtils.WriteToStream(ms, (int)myTargetType);
        CUtils.WriteToStream(ms, (int)myTargetClasses);
        CUtils.WriteToStream(ms, myTargetIsEnemy);
        CUtils.WriteToStream(ms, myValueBase);
        CUtils.WriteToStream(ms, myValueFactor);
        CUtils.WriteToStream(ms, m_subSkillID);
        CUtils.WriteToStream(ms, m_delay);
        CUtils.WriteToStream(ms, m_showTooltip);
    }
}
