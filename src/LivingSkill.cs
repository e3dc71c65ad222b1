/*
 * Defines a castable ability owned by a Living caster, together with its costs, cooldown,
 * targeting shape, level and XP. TryCast checks the requirements, turns the caster and starts the
 * animation. A cast with no cast time applies at once; a timed cast registers a damage listener
 * that can stop it. ApplyEffects checks the requirements again, charges cooldown and costs, builds
 * a TargetingHelper and starts each matching BaseSkillFunction. The static definition and the
 * per-character progress (level, XP, subskill, crystals) are serialized separately, and each
 * reader must consume fields in exactly the order its writer emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class LivingSkill : ILevelable, ISerializable, ICooldownable
{
    public EventHandler OnInterrupted;
    public EventHandler OnSkillUsed;
    public EventHandler OnLevelChanged;
    public EventHandler OnPowerCrystalsUsedChanged;
    public EventHandler OnXPChanged;

    public string IconID;
    public bool Hidden;

    private float m_cooldownTime;
    private string m_sharedCooldownID;

    public int SpellAnimID;
    public float CastTime;
    public bool IsUninterruptable;
    public bool CanMoveWhileCasting;
    public bool CanTurnWhileCasting;



    public bool HasTrail;
    public int TrailID;
     
    public bool IsChanneling;
    public EDamageType DamageType;
    public float Range;
    public float Radius;
    public float Width;
    public float Angle;
    public int MaxTargets;
    public bool SetInFightWhenExecuting;

    /// <summary>
    /// Every public constructor chains here, so the effect list exists before the stream
    /// constructor adds effects or AddEffect is called.
    /// </summary>
    private LivingSkill()
    {
        m_effectList = new List<BaseSkillFunction>();
    }

    public LivingSkill(string id) : this()
    {
        ID = id;
    }

    /// <summary>
    /// Reads fields in exactly the order Serialize writes them. Adding, removing or reordering a
    /// field on one side without the other shifts every later read.
    /// </summary>
    public LivingSkill(MemoryStream ms) : this()
    {
        ID = CUtils.ReadFromStreamString(ms);
        IconID = CUtils.ReadFromStreamString(ms);
        Hidden = CUtils.ReadFromStreamBool(ms);
        CostHealth = CUtils.ReadFromStreamFloat(ms);
        CostStamina = CUtils.ReadFromStreamFloat(ms);
        CostAdrenaline = CUtils.ReadFromStreamFloat(ms);
        CostFocus = CUtils.ReadFromStreamFloat(ms);
        CostMana = CUtils.ReadFromStreamFloat(ms);
        NeededMainhandType = (EWeaponType)CUtils.ReadFromStreamInt(ms);
        NeededOffhandType = (EOffhandType)CUtils.ReadFromStreamInt(ms);
        m_cooldownTime = CUtils.ReadFromStreamFloat(ms);
        m_sharedCooldownID = CUtils.ReadFromStreamString(ms);

        SpellAnimID = CUtils.ReadFromStreamInt(ms);
        CastTime = CUtils.ReadFromStreamFloat(ms);
        IsUninterruptable = CUtils.ReadFromStreamBool(ms);
        CanMoveWhileCasting = CUtils.ReadFromStreamBool(ms);
        CanTurnWhileCasting = CUtils.ReadFromStreamBool(ms);
        HasTrail = CUtils.ReadFromStreamBool(ms);
        TrailID = CUtils.ReadFromStreamInt(ms);
        IsChanneling = CUtils.ReadFromStreamBool(ms);
        DamageType = (EDamageType)CUtils.ReadFromStreamInt(ms);
        SetInFightWhenExecuting = CUtils.ReadFromStreamBool(ms);
        Range = CUtils.ReadFromStreamFloat(ms);
        Radius = CUtils.ReadFromStreamFloat(ms);
        Width = CUtils.ReadFromStreamFloat(ms);
        Angle = CUtils.ReadFromStreamFloat(ms);
        MaxTargets = CUtils.ReadFromStreamInt(ms);

        XPGain = CUtils.ReadFromStreamUInt(ms);

        int len = CUtils.ReadFromStreamInt(ms);

        for(int i = 0; i < len; i++)
        {
            // Each effect is stored as a type name followed by its own data. The type is built
            // through a public constructor taking the MemoryStream, which reads that data from the
            // current position.
            Type type = Type.GetType(CUtils.ReadFromStreamString(ms));
            BaseSkillFunction bsf = Activator.CreateInstance(type, ms) as BaseSkillFunction;

            // AddEffectIntern does not call setSubSkillID or setDelay, so those values are not
            // reset here.
            AddEffectIntern(bsf);
        }
    }

    public string ID
    {
        get;
        private set;
    }

    virtual public string getName()
    {
        return UIManager.GetLngSkills(ID + ".Name");
    }

    virtual public string getDesc()
    {
        return UIManager.GetLngSkills(ID + ".Desc");
    }
    virtual public EItemRarity getRarity()
    {
        // Maps the crystal count straight to a rarity value. UsedPowerCrystals is clamped to 0..5,
        // so only the first six enum values can result.
        return (EItemRarity)UsedPowerCrystals;
    }

    public float CostHealth { get; set; }
    public float CostStamina { get; set; }
    public float CostMana { get; set; }
    public float CostAdrenaline { get; set; }
    public float CostFocus { get; set; }

    public EWeaponType NeededMainhandType { get; set; }
    public EOffhandType NeededOffhandType { get; set; }

    public float CooldownTime
    {
        get
        {
            return m_cooldownTime;
        }
        set
        {
            m_cooldownTime = value;
        }
    }
    public string SharedCooldownID
    {
        get
        {
            // A null or empty shared id falls back to ID, so such a skill has its own cooldown
            // entry. Skills that set the same shared id start and check one common cooldown.
            return string.IsNullOrEmpty(m_sharedCooldownID) ? ID : m_sharedCooldownID;
        }
        set
        {
            m_sharedCooldownID = value;
        }
    }
    public bool IsCasting
    {
        get;
        private set;
    }
    private Living m_caster;
    public Living Caster
    {
        get
        {
            return m_caster;
        }
    }
    private Vector3 m_targetPosition;
    public Vector3 GroundTarget
    {
        get
        {
            return m_targetPosition;
        }
    }
    private Vector3 m_targetDirection;
    private TargetingHelper m_targetHelper = null;

    private List<BaseSkillFunction> m_effectList;
    public int FunctionsCount
    {
        get
        {
            return m_effectList.Count;
        }
    }

    public List<string> getTooltipLines()
    {
        List<string> desc = new List<string>();

        foreach(BaseSkillFunction bsf in m_effectList)
        {
            // Functions with SubSkillID 0 always show. Any other id shows only when it equals the
            // chosen subskill category.
            if (bsf.SubSkillID != 0 && bsf.SubSkillID != ChoosedSubskillCategory)
                continue;
            if (!bsf.IsTooltipVisible)
                continue;

            // The level is pushed into the function before its line is read, so the text reflects
            // current progress: Level for base functions, UsedPowerCrystals for subskill
            // functions.
            bsf.setLevel(bsf.SubSkillID == 0 ? Level : UsedPowerCrystals);

            desc.Add(bsf.getTooltipLine());
        }

        return desc;
    }
    public void SetParent(Living caster)
    {
        m_caster = caster;
    }
    /// <summary>
    /// Returns false with no side effects beyond storing the target when there is no caster or a
    /// requirement fails. getLastErrorMessage then describes the failure.
    /// </summary>
    public bool TryCast(Vector3 target)
    {
        if (m_caster == null)
            return false;

        m_targetPosition = target;
        m_targetDirection = m_targetPosition - m_caster.Position;

        if (!checkRequirements(m_caster))
            return false;

        // Drops every handler attached before this cast, so anyone who wants the interrupt notice
        // must subscribe after TryCast returns.
        OnInterrupted = null;

        IsCasting = true;


        // The y component is zeroed so the caster only turns horizontally toward the target.
        m_caster.setRotation(new Vector3(m_targetDirection.x, 0, m_targetDirection.z), true);
        m_caster.setSkillAnimation(this, SpellAnimID, CastTime);

        if(CastTime > 0)
        {
            // For timed casts nothing is applied here. The damage listener can stop the cast until
            // stopCasting removes it.
            BaseManager<EventManager>.Instance.addListener(m_caster, EventManager.EConditionType.Final, EventManager.EEventType.DamageReceivedEvent, OnCasterDamage);
        }
        else
        {
            ApplyEffects();
        }

        return true;
    }

    /// <summary>
    /// Only positive costs are subtracted, so a zero or negative cost never changes a stat.
    /// </summary>
    private void reduceCosts()
    {
        if (CostHealth > 0)
            m_caster.HealthStat.CurrentValue -= CostHealth;
        if (CostStamina > 0)
            m_caster.StaminaStat.CurrentValue -= CostStamina;
        if (CostAdrenaline > 0)
            m_caster.AdrenalineStat.CurrentValue -= CostAdrenaline;
        if (CostFocus > 0)
            m_caster.FocusStat.CurrentValue -= CostFocus;
        if (CostMana > 0)
            m_caster.ManaStat.CurrentValue -= CostMana;
    }

    private void stopCasting(bool forced)
    {
        IsCasting = false;

        // Runs on both normal completion and interruption, so the damage listener never outlives
        // the cast.
        BaseManager<EventManager>.Instance.remListener(m_caster, EventManager.EConditionType.Final, EventManager.EEventType.DamageReceivedEvent, OnCasterDamage);

        // OnInterrupted fires only for forced stops, not when ApplyEffects ends the cast normally.
        if(forced && OnInterrupted != null)
        {
            OnInterrupted.Invoke(this, null);
        }
    }

    private void OnCasterDamage(WorldEntity caster, BaseEvent e)
    {
        DamageEvent dmgevt = e as DamageEvent;

        if (dmgevt == null)
            return;

        if (!IsCasting)
            return;

        if (IsUninterruptable)
            return;

        // Damage that was fully absorbed (final damage 0 or less) does not interrupt.
        if (dmgevt.FinalDamage <= 0)
            return;
        m_caster.stopSkillCasting();
    }

    public void DoInterrupt()
    {
        // Passing IsCasting means OnInterrupted fires only if a cast was actually in progress.
        // Calling this when idle just clears the flag and removes the listener.
        stopCasting(IsCasting);
    }

    virtual public void ApplyEffects()
    {
        // Ends the casting state without firing OnInterrupted before anything else, so even a
        // failed requirement check below leaves no listener behind.
        stopCasting(false);

        // Requirements are checked again because the cooldown or resources may have changed during
        // the cast time.
        if (!checkRequirements(m_caster))
            return;

        // Cooldown and costs are charged only after the second check passes, so a failed cast
        // costs nothing.
        m_caster.addCooldown(SharedCooldownID, CooldownTime);
        reduceCosts();

        m_targetHelper = new TargetingHelper(m_caster, m_caster.Position, m_targetDirection, m_targetPosition, Range, Radius, Width, Angle);

        

        m_caster.setRotation(m_caster.DirectionForward);

        if(SpellAnimID > 0)
            m_caster.executeAnimation();

        if(SetInFightWhenExecuting)
            m_caster.setInFight();

        foreach (BaseSkillFunction bsf in m_effectList)
        {
            if(bsf.SubSkillID != 0 && bsf.SubSkillID != ChoosedSubskillCategory)
                continue;

            // Uses the same subskill filter and level choice as getTooltipLines, so tooltip and
            // effect use matching levels.
            bsf.StartEffect(m_targetHelper, bsf.SubSkillID == 0 ? Level : UsedPowerCrystals);
        }

        // XP is granted only on this path; ApplyEffectAsItem grants none.
        receiveXP(XPGain);

        if (OnSkillUsed != null)
        {
            OnSkillUsed.Invoke(this, null);
        }
    }

    /// <summary>
    /// Assigns the caster directly and checks only the cooldown, not resources or equipment, then
    /// still deducts costs and applies the matching effects. Returns false only when the cooldown
    /// is active.
    /// </summary>
    virtual public bool ApplyEffectAsItem(Living caster, Vector3 position)
    {
        m_caster = caster;
        m_targetPosition = position;
        m_targetDirection = m_targetPosition - m_caster.Position;

        if (m_caster.isCoolingDown(SharedCooldownID))
            return false;

        m_caster.addCooldown(SharedCooldownID, CooldownTime);
        reduceCosts();

        m_targetHelper = new TargetingHelper(m_caster, m_caster.Position, m_targetDirection, m_targetPosition, Range, Radius, Width, Angle);

        foreach (BaseSkillFunction bsf in m_effectList)
        {
            if(bsf.SubSkillID != 0 &&  bsf.SubSkillID != ChoosedSubskillCategory)
                continue;
            bsf.StartEffect(m_targetHelper, bsf.SubSkillID == 0 ? Level : UsedPowerCrystals);
        }

        if (OnSkillUsed != null)
        {
            OnSkillUsed.Invoke(this, null);
        }

        return true;
    }

    private int m_lastRequirmentError;
    private Living m_lastErrorCaster;

    /// <summary>
    /// Stores the code and caster so getLastErrorMessage can build the text later. Zero means
    /// success.
    /// </summary>
    public bool checkRequirements(Living liv)
    {
        m_lastRequirmentError = internCheckRequirements(liv);
        m_lastErrorCaster = liv;

        return m_lastRequirmentError == 0;
    }

    /// <summary>
    /// Returns the first failing check in this order: -1 cooldown, -2 to -6 health, stamina,
    /// adrenaline, focus and mana, -7 mainhand, -8 offhand, then any nonzero code from
    /// checkAdditionalRequirements. Subclass codes should avoid these values.
    /// </summary>
    private int internCheckRequirements(Living liv)
    {
        if (liv.isCoolingDown(SharedCooldownID))
            return -1;

        if (liv.HealthStat.CurrentValue < CostHealth)
            return -2;
        if (liv.StaminaStat.CurrentValue < CostStamina)
            return -3;
        if (liv.AdrenalineStat.CurrentValue < CostAdrenaline)
            return -4;
        if (liv.FocusStat.CurrentValue < CostFocus)
            return -5;
        if (liv.ManaStat.CurrentValue < CostMana)
            return -6;

        // EWeaponType.None and EOffhandType.None mean no equipment requirement.
        if (NeededMainhandType != EWeaponType.None)
        {
            if (liv.WeaponType != NeededMainhandType)
                return -7;
        }

        if (NeededOffhandType != EOffhandType.None)
        {
            if (liv.OffhandType != NeededOffhandType)
                return -8;
        }

        {
            int error = checkAdditionalRequirements(liv);

            if (error != 0)
                return error;
        }

        return 0;
    }

    public string getLastErrorMessage()
    {
        // Returns null after a success or before any check has run.
        if (m_lastRequirmentError == 0 || m_lastErrorCaster == null)
            return null;

        if (m_lastRequirmentError == -1)
            return createErrorMessage("LivingSkill.Error.Cooldown");
        // Arguments are the caster's current value and its Value from the stat, formatted into the
        // localized template.
        if (m_lastRequirmentError == -2)
            return createErrorMessage("LivingSkill.Error.Health",m_lastErrorCaster.HealthStat.CurrentValue.ToString(), m_lastErrorCaster.HealthStat.Value.ToString());
        if (m_lastRequirmentError == -3)
            return createErrorMessage("LivingSkill.Error.Stamina", m_lastErrorCaster.StaminaStat.CurrentValue.ToString(), m_lastErrorCaster.StaminaStat.Value.ToString());
        if (m_lastRequirmentError == -6)
            return createErrorMessage("LivingSkill.Error.Mana", m_lastErrorCaster.ManaStat.CurrentValue.ToString(), m_lastErrorCaster.ManaStat.Value.ToString());
        if (m_lastRequirmentError == -4)
            return createErrorMessage("LivingSkill.Error.Adrenaline", m_lastErrorCaster.AdrenalineStat.CurrentValue.ToString(), m_lastErrorCaster.AdrenalineStat.Value.ToString());

        // Any code not matched above is passed to the subclass hook, which returns null in this
        // base class.
        return getAdditionalErrorMessage(m_lastRequirmentError, m_lastErrorCaster);
    }

    virtual protected string getAdditionalErrorMessage(int errorid, Living caster)
    {
        return null;
    }

    protected string createErrorMessage(string key, params string[] args)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        return CUtils.Format(UIManager.GetLngInterface(key), args);
    }

    virtual protected int checkAdditionalRequirements(Living liv)
    {
        return 0;
    }
    public void AddEffect(BaseSkillFunction effect)
    {
        AddEffect(0, effect);
    }
    public void AddEffect(byte subSkillID, BaseSkillFunction effect)
    {
        AddEffect(subSkillID, 0f, effect);
    }
    public void AddEffect(float delay, BaseSkillFunction effect)
    {
        AddEffect(0, delay, effect);
    }
    /// <summary>
    /// Stamps the subskill id and delay on the function, then links it to this skill as parent.
    /// </summary>
    public void AddEffect(byte subSkillID, float delay, BaseSkillFunction effect)
    {
        effect.setSubSkillID(subSkillID).setDelay(delay); ;

        m_effectList.Add(effect);
        effect.setParent(this);
    }
    private void AddEffectIntern(BaseSkillFunction effect)
    {
        m_effectList.Add(effect);
        effect.setParent(this);
    }



    private byte m_myPowerCrystalUsed;
    public byte UsedPowerCrystals
    {
        get
        {
            return m_myPowerCrystalUsed;
        }
        set
        {
            // Values above MaxPowerCrystals are clamped, so setting 7 stores 5. The change event
            // fires on every assignment, even when the value is unchanged.
            m_myPowerCrystalUsed = value;
            if (m_myPowerCrystalUsed > MaxPowerCrystals)
                m_myPowerCrystalUsed = MaxPowerCrystals;

            if (OnPowerCrystalsUsedChanged != null)
                OnPowerCrystalsUsedChanged.Invoke(this, null);
        }
    }
    public byte MaxPowerCrystals
    {
        get
        {
            return 5;
        }
    }

    private ushort m_myLevel;
    public ushort Level
    {
        get
        {
            return m_myLevel;
        }
        private set
        {
            m_myLevel = value;
        }
    }
    public ushort MaxLevel
    {
        get
        {
            // Without a caster the cap is 50. Otherwise it is the caster's base level, so the cap
            // can change when the skill gets a parent.
            return (ushort)(m_caster != null ? m_caster.LevelStat.BaseValue : 50);
        }
    }

    public void setLevel(ushort lvl)
    {
        Level = lvl;
    }

    private uint m_myXPAmount;
    public uint XPGain;

    public uint XPAmount
    {
        get
        {
            return m_myXPAmount;
        }
        // At or above MaxLevel, XP is forced to 0. Otherwise, reaching the requirement raises
        // Level and subtracts the old requirement by assigning XPAmount again. That nested
        // assignment checks again against the new level's requirement and can level up again.
        protected set
        {
            if (Level >= MaxLevel)
            {
                m_myXPAmount = 0;
                return;
            }

            m_myXPAmount = value;
            uint reqXP = XPForLevelUp;
            if (m_myXPAmount >= reqXP)
            {
                Level++;

                // The outer assignment sets m_levelUpBlock, so nested level-ups raise no events.
                // The outer call then raises OnLevelChanged once and OnXPChanged once.
                if (!m_levelUpBlock)
                {
                    m_levelUpBlock = true;
                    XPAmount -= reqXP;
                    m_levelUpBlock = false;

                    if (OnLevelChanged != null)
                        OnLevelChanged.Invoke(this, null);
                }
                else
                {
                    XPAmount -= reqXP;
                }
            }

            if (!m_levelUpBlock && OnXPChanged != null)
                OnXPChanged.Invoke(this, null);
        }
    }
    public uint RemainingXP
    {
        get
        {
            // Assumes XPAmount is below the requirement, which the setter keeps by leveling up
            // whenever it is reached.
            return XPForLevelUp - XPAmount;
        }
    }
    public uint XPForLevelUp
    {
        get
        {
            // Grows quadratically with level. At Level 2 the requirement is BASE + FACTOR * 2 * 3
            // = BASE + 6 * FACTOR.
            return CGlobals.SKILL_NEEDED_XP_BASE + CGlobals.SKILL_NEEDED_XP_FACTOR * (uint)Level * (uint)(Level + 1);
        }
    }

    public float XPProgress
    {
        get
        {
            // Fraction of the current level's requirement, from 0 up to just under 1, since the
            // setter levels up at 1.
            return (m_myXPAmount / (float)XPForLevelUp);
        }
    }

    private bool m_levelUpBlock;

    public byte ChoosedSubskillCategory;

    /// <summary>
    /// Zero XP is ignored. A single gain is capped at the current requirement, so one call adds at
    /// most one level's worth before the setter's leveling runs.
    /// </summary>
    public void receiveXP(uint xp)
    {
        if (xp == 0)
            return;

        if (xp > XPForLevelUp)
            xp = XPForLevelUp;

        XPAmount += xp;
    }

    public virtual void Serialize(MemoryStream ms)
    {
        CUtils.WriteToStream(ms, ID);
        CUtils.WriteToStream(ms, IconID);
        CUtils.WriteToStream(ms, Hidden);
        CUtils.WriteToStream(ms, CostHealth);
        CUtils.WriteToStream(ms, CostStamina);
        CUtils.WriteToStream(ms, CostAdrenaline);
        CUtils.WriteToStream(ms, CostFocus);
        CUtils.WriteToStream(ms, CostMana);
        CUtils.WriteToStream(ms, (int)NeededMainhandType);
        CUtils.WriteToStream(ms, (int)NeededOffhandType);
        CUtils.WriteToStream(ms, m_cooldownTime);
        // The raw field is written, not the ID fallback, so an empty shared id stays empty after a
        // round trip.
        CUtils.WriteToStream(ms, m_sharedCooldownID);

        CUtils.WriteToStream(ms, SpellAnimID);
        CUtils.WriteToStream(ms, CastTime);
        CUtils.WriteToStream(ms, IsUninterruptable);
        CUtils.WriteToStream(ms, CanMoveWhileCasting);
        CUtils.WriteToStream(ms, CanTurnWhileCasting);
        CUtils.WriteToStream(ms, HasTrail);
        CUtils.WriteToStream(ms, TrailID);
        CUtils.WriteToStream(ms, IsChanneling);
        CUtils.WriteToStream(ms, (int)DamageType);
        CUtils.WriteToStream(ms, SetInFightWhenExecuting);
        CUtils.WriteToStream(ms, Range);
        CUtils.WriteToStream(ms, Radius);
        CUtils.WriteToStream(ms, Width);
        CUtils.WriteToStream(ms, Angle);
        CUtils.WriteToStream(ms, MaxTargets);

        CUtils.WriteToStream(ms, XPGain);

        CUtils.WriteToStream(ms, m_effectList.Count);

        foreach(BaseSkillFunction bsf in m_effectList)
        {
            // Writes the short type name that the stream constructor passes to Type.GetType, then
            // the function's own data.
            CUtils.WriteToStream(ms, bsf.GetType().Name);
            bsf.Serialize(ms);
        }
    }

    #region ILevelable implementation

    public void DeserializeLevel(MemoryStream ms)
    {
        byte ver = CUtils.ReadFromStreamByte(ms);

        if (ver >= 0)
        {
            // Level is read before XPAmount because the XP setter compares against Level and
            // MaxLevel. MaxLevel uses 50 if no caster is set yet.
            Level = CUtils.ReadFromStreamUShort(ms);
            XPAmount = CUtils.ReadFromStreamUInt(ms);
            ChoosedSubskillCategory = CUtils.ReadFromStreamByte(ms);
            UsedPowerCrystals = CUtils.ReadFromStreamByte(ms);
        }
        else
        {
            throw new Exception("Illegal version");
        }
    }
    public void SerializeLevel(MemoryStream ms)
    {
        // Writes version byte 0 first; DeserializeLevel reads it before the four progress fields
        // in the same order.
        CUtils.WriteToStream(ms, (byte)0);
        CUtils.WriteToStream(ms, Level);
        CUtils.WriteToStream(ms, XPAmount);
        CUtils.WriteToStream(ms, ChoosedSubskillCategory);
        CUtils.WriteToStream(ms, UsedPowerCrystals);
    }
    #endregion

}
