/*
 * Living is a networked game character that combines stats, equipment, skills, buffs, commands,
 * movement physics, melee and projectile attacks, and damage and healing. Init links the vital and
 * formula stats from a stat collection and attaches an equipment container. EntityAwake caches the
 * sibling components, so it must run before Init. Each EntityUpdate runs stepPreUpdate and then,
 * unless the character is frozen, stepUpdate. stepPreUpdate clears the input, applies pending
 * command changes, runs the chunk check, the adapter and the commands; stepUpdate ticks buffs, the
 * cast timer and regeneration. Replicated values live on the Bolt state of
 * MultiplayerLivingEntity, and health, damage, regeneration and death are computed only where the
 * code checks for server or owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Living : WorldEntity
{
    /// <summary>
    /// Multiplier on engine gravity for vertical speed in updateMovement; setJumpHeight uses the
    /// matching constant 4, so jump heights assume this doubled gravity.
    /// </summary>
    protected const float InternGravityFactor = 2f;

    #region Events
    /// <summary>
    /// Raised by addDamageToEntity with the target and the new DamageEvent, before the target
    /// processes it.
    /// </summary>
    public EventHandler<LivingRaiseDamageEventArgs> OnRaiseDamage;
    public EventHandler<SkillChangedEventArgs> OnSkillListChanged;
    public EventHandler OnBuffListChanged;
    public EventHandler OnDieEvent;
    public EventHandler<LevelChangeEventArgs> OnLevelChanged;
    #endregion

    #region Attributes

    /// <summary>
    /// Source of every stat field below; set by Init, and equipment modifiers are applied to it.
    /// </summary>
    protected BaseStatCollection myStats;

    protected FormulaStat myHealthRegStat;
    protected FormulaStat myStaminaRegStat;
    protected FormulaStat myManaRegStat;
    protected FormulaStat myAdrenalineRegStat;
    protected FormulaStat myFocusRegStat;
    protected FormulaStat myMoveSpeedStat;
    protected FormulaStat myAttackSpeedStat;

    #region Inventory

    public EventHandler OnEquipmentContainerChanged;
    /// <summary>
    /// Backing field of Equipment; getHelperAttribute also swaps it briefly without going through
    /// the setter.
    /// </summary>
    private ItemEquipmentContainer m_myEquipment;

    public ItemEquipmentContainer Equipment
    {
        get
        {
            return this.m_myEquipment;
        }
        protected set
        {
            // Detaches the old container before attaching the new one, so an old container's
            // events and modifiers never stay on this character.
            if (this.m_myEquipment != null)
            {
                this.m_myEquipment.OnInventoryChanged -= this.EquipmentInventoryChanged;
                this.m_myEquipment.OnDurabilityChanged -= this.EquipmentDurabilityChanged;
                this.m_myEquipment.setLiving(null);
                this.m_myEquipment.ModifierGroup.Clear();
                this.myCustomization.DeInit();
            }

            this.m_myEquipment = value;
            if (this.m_myEquipment != null)
            {
                this.m_myEquipment.OnInventoryChanged += this.EquipmentInventoryChanged;
                this.m_myEquipment.OnDurabilityChanged += this.EquipmentDurabilityChanged;
                this.m_myEquipment.setLiving(this);
                // Equipment modifiers go into myStats here, so myStats must already be set, as
                // Init ensures by assigning it before calling changeEquipment.
                this.m_myEquipment.ModifierGroup.ApplyModifier(this.myStats);
                this.m_myEquipment.refreshModifier();
                this.myCustomization.Init();
                this.myCustomization.UpdateVisualSlots(this.m_myEquipment.getVisualGroup());

                // Runs the inventory handler once by hand so the cached weapon, offhand, attack
                // distance and projectile come from the new container immediately.
                this.EquipmentInventoryChanged(this.m_myEquipment, null);
            }

            // Fires even when the new container is null.
            if (this.OnEquipmentContainerChanged != null)
            {
                this.OnEquipmentContainerChanged(this, null);
            }
        }
    }

    public void changeEquipment(ItemEquipmentContainer container)
    {
        this.Equipment = container;

        // Uses Unity's implicit bool on the component, so a destroyed or unset animation
        // controller is skipped.
        if (this.myAnimController)
        {
            this.myAnimController.refreshAnimationController();
        }
    }
    #endregion

    public virtual bool DieWhenChunkGetsUnloaded
    {
        get
        {
            return true;
        }
    }

    public TMPro.TextMeshPro NameText
    {
        get
        {
            return this.myCustomization.TextName;
        }
        set
        {
            this.myCustomization.TextName = value;
        }
    }

    #region Level Stat
    private ModifiableStat m_levelStat;

    public ModifiableStat LevelStat
    {
        get
        {
            return this.m_levelStat;
        }
    }

    public override ushort Level
    {
        get
        {
            // Truncates the stat's base value to ushort.
            return (ushort)this.m_levelStat.BaseValue;
        }
    }

    public override void setLevel(ushort level)
    {
        // A null level stat, as before Init, only skips the assignment; OnLevelChanged still
        // fires.
        if (this.m_levelStat != null)
            this.m_levelStat.BaseValue = level;

        if (this.OnLevelChanged != null)
            this.OnLevelChanged(this, new LevelChangeEventArgs(0));
    }
    #endregion

    #region Vital Stats

    #region Health Stat
    private VitalStat m_healthStat;

    public VitalStat HealthStat
    {
        get
        {
            return this.m_healthStat;
        }
    }
    #endregion

    #region Stamina Stat
    private VitalStat m_staminaStat;
    #endregion

    public VitalStat StaminaStat
    {
        get
        {
            return this.m_staminaStat;
        }
    }

    #region Mana Stat
    private VitalStat m_manaStat;

    public VitalStat ManaStat
    {
        get
        {
            return this.m_manaStat;
        }
    }

    public virtual bool hasMana
    {
        get
        {
            return true;
        }
    }
    #endregion

    #region Adrenaline Stat
    private VitalStat m_adrenalineStat;

    public VitalStat AdrenalineStat
    {
        get
        {
            return this.m_adrenalineStat;
        }
    }

    public virtual bool hasAdrenaline
    {
        get
        {
            return false;
        }
    }
    #endregion

    #region Focus Stat
    private VitalStat m_focusStat;

    public VitalStat FocusStat
    {
        get
        {
            return this.m_focusStat;
        }
    }

    public virtual bool hasFocus
    {
        get
        {
            return false;
        }
    }
    #endregion

    #endregion

    #region Movement Stats

    #region Live Information
    /// <summary>
    /// While true, CanReceiveDamage is false, so attacks and damage pass this character by.
    /// </summary>
    public bool IsEvading;

    public bool IsDead
    {
        get
        {
            // Counts the character as dead when it was destroyed (Unity null), lacks its
            // multiplayer component or Bolt entity, is detached, or the replicated flag is set.
            // Many getters below check IsDead first so they never touch state on a detached
            // entity.
            return this == null || this.myMultiplayerComponent == null || this.myMultiplayerComponent.entity == null || !this.myMultiplayerComponent.entity.isAttached || this.myMultiplayerComponent.state.IsDead;
        }
        protected set
        {
            // Writes the replicated flag and then runs the updateDeadState hook; internDie sets
            // this before anything else in the death sequence.
            this.myMultiplayerComponent.state.IsDead = value;
            this.updateDeadState();
        }
    }

    public override bool CanReceiveDamage
    {
        get
        {
            return !this.IsDead && !this.IsEvading && base.CanReceiveDamage;
        }
    }
    #endregion

    public virtual bool IsFreezed
    {
        get
        {
            // Also true while the stuck-in-chunk timer is above zero and while dead. EntityUpdate
            // skips stepUpdate and updateMovement cancels input in that case.
            return m_stuckInChunk > 0f || IsDead || m_isFreezed;
        }

        set
        {
            m_isFreezed = value;
        }
    }

    public bool IsStunned
    {
        get
        {
            return !this.IsDead && this.myMultiplayerComponent.state.IsStunned;
        }
        set
        {
            this.myMultiplayerComponent.state.IsStunned = value;
        }
    }

    public bool IsMezzed
    {
        get
        {
            return !this.IsDead && this.myMultiplayerComponent.state.IsMezzed;
        }
        set
        {
            this.myMultiplayerComponent.state.IsMezzed = value;
        }
    }

    protected virtual bool hasComplexGroundCheck
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Manual freeze flag; combined with the other conditions in IsFreezed.
    /// </summary>
    private bool m_isFreezed;

    #region Calculatable Informations

    private bool m_isGrounded;

    /// <summary>
    /// Is on Ground
    /// </summary>
    public bool IsGrounded
    {
        get
        {
            return this.m_isGrounded;
        }
        set
        {
            this.m_isGrounded = value;
        }
    }

    public bool CanMove
    {
        get
        {
            // Casting blocks movement unless the current skill allows moving while casting.
            return !this.IsFreezed && !this.IsStunned && !this.IsMezzed && (this.m_curCastingSkill == null || this.m_curCastingSkill.CanMoveWhileCasting);
        }
    }

    public bool CanTurn
    {
        get
        {
            return !this.IsFreezed && !this.IsStunned && !this.IsMezzed && (this.m_curCastingSkill == null || this.m_curCastingSkill.CanTurnWhileCasting);
        }
    }
    #endregion

    #region Move Stats
    #region Max Move Speed

    /// <summary>
    /// Maximale Laufgeschwindigkeit von Status-Effekten.
    /// </summary>
    public float MaxMoveSpeed
    {
        get
        {
            if (myMoveSpeedStat == null)
                return 0f;

            // Base speed times the Movespeed stat, e.g. base 4 and stat 1.25 give 5; returns 0
            // before Init has set the stat.
            return this.m_maxMoveSpeed * this.myMoveSpeedStat.Value;
        }
        protected set
        {
            this.m_maxMoveSpeed = value;
        }
    }
    #endregion

    #region Cur Velocity

    private Vector3 m_curVelocity;

    public Vector3 CurVelocity
    {
        get
        {
            return this.m_curVelocity;
        }
        set
        {
            this.m_curVelocity = value;
            // Each velocity write also refreshes the velocity in local space.
            this.updateFacedVelocity();
        }
    }

    internal void updateFacedVelocity()
    {
        // Converts world velocity into the character's local space: z is forward speed and x
        // sideways speed, which the IsMoving check reads.
        this.CurFacedVelocity = this.myTransform.InverseTransformDirection(this.CurVelocity);
    }

    public Vector3 CurFacedVelocity
    {
        get;
        private set;
    }

    public bool IsMoving
    {
        get
        {
            // Compares squared local horizontal speed with 0.04, so the character counts as moving
            // above 0.2 units per second, e.g. local (0.15, 0, 0.15) gives 0.045 and counts.
            return this.CurFacedVelocity.x * this.CurFacedVelocity.x + this.CurFacedVelocity.z * this.CurFacedVelocity.z > 0.04f;
        }
    }
    #endregion

    #region Vertical Speed

    private float m_curVerticalSpeed;

    public float CurVerticalSpeed
    {
        get
        {
            return this.m_curVerticalSpeed;
        }
        set
        {
            this.m_curVerticalSpeed = value;
        }
    }

    public bool IsFalling
    {
        get
        {
            // Uses the smoothed velocity, so falling starts below -0.2, which is also the floor
            // that grounded characters keep on their vertical speed.
            return this.CurVelocity.y < -0.2f;
        }
    }

    private bool m_isJumping;

    public bool IsJumping
    {
        get
        {
            return this.m_isJumping;
        }
        set
        {
            this.m_isJumping = value;
        }
    }

    private float m_jumpPower;

    public float JumpPower
    {
        get
        {
            return this.m_jumpPower;
        }
        protected set
        {
            this.m_jumpPower = value;
        }
    }
    #endregion

    #region Max Velocity

    private float m_maxVelocity;

    public float MaxVelocity
    {
        get
        {
            return this.m_maxVelocity;
        }
        protected set
        {
            this.m_maxVelocity = value;
        }
    }
    #endregion
    #endregion

    #region UI Informations
    public virtual float MyNameDistance
    {
        get
        {
            // Distance within which EntityManager shows this character's name; updateStepName
            // compares it with the distance to the local player.
            return BaseManager<EntityManager>.Instance.getNameRange(this);
        }
    }
    #endregion

    #region Gravity

    protected bool meIsControlling
    {
        get
        {
            // True where this peer controls the Bolt entity.
            return BoltEntity.hasControl;
        }
    }

    protected bool meIsManaging
    {
        get
        {
            // True on the owner of the Bolt entity when no one here controls it, i.e. the owner
            // runs a character without local input.
            return BoltEntity.isOwner && !BoltEntity.hasControl;
        }
    }

    protected BoltEntity BoltEntity
    {
        get
        {
            return myMultiplayerComponent.entity;
        }
    }

    public float GravityFactor
    {
        get
        {
            // Dead characters report 1 and ignore writes, because the replicated state may no
            // longer be reachable.
            if (this.IsDead)
                return 1f;

            return this.myMultiplayerComponent.state.GravityFactor;
        }
        private set
        {
            if (this.IsDead)
                return;

            this.myMultiplayerComponent.state.GravityFactor = value;
        }
    }
    #endregion
    #endregion

    #region Skills
    protected List<LivingSkill> mySkills;

    #region Informations

    public int SkillCount
    {
        get
        {
            return this.mySkills.Count;
        }
    }

    public LivingSkill getSkill(int id)
    {
        // Index into the skill list, not a lookup by ID; throws for an index out of range.
        return this.mySkills[id];
    }

    public LivingSkill getSkill(string id)
    {
        // Linear search by ID; null when no skill matches. addSkill uses it to reject duplicates.
        foreach (LivingSkill ls in mySkills)
        {
            if (ls.ID == id)
                return ls;
        }

        return null;
    }

    public bool hasSkill(string id)
    {
        foreach (LivingSkill ls in mySkills)
        {
            if (ls.ID == id)
                return true;
        }

        return false;
    }
    #endregion

    #region Cast Base Information

    /// <summary>
    /// ID of current SpellAnimation
    /// </summary>
    public int SkillSpellAnimID
    {
        get
        {
            // Replicated animation ID of the current spell; stopSkillCasting resets it to 0.
            return this.myMultiplayerComponent.state.SpellAnimID;
        }
        set
        {
            this.myMultiplayerComponent.state.SpellAnimID = value;
        }
    }

    public float SkillCastingTime
    {
        get
        {
            return this.m_skillCastingTime;
        }
    }

    /// <summary>
    /// Countdown read by stepUpdate: effects apply when it drops below zero, and the cast ends once
    /// it is negative and the animation has stopped casting.
    /// </summary>
    private float m_skillCastingTime;
    /// <summary>
    /// Set by executeAnimation so the next drop below zero does not apply the effects again.
    /// </summary>
    private bool m_skillCastingFinished;

    public LivingSkill CurCastingSkill
    {
        get
        {
            return this.m_curCastingSkill;
        }
    }

    /// <summary>
    /// Skill being cast, set by setSkillAnimation and cleared by stopSkillCasting; a non-null value
    /// blocks new casts and halves movement speed.
    /// </summary>
    private LivingSkill m_curCastingSkill;

    public bool IsUsingSkill
    {
        get
        {
            return this.m_curCastingSkill != null;
        }
    }

    public bool IsSkillCasting
    {
        get
        {
            return this.m_curCastingSkill != null && this.m_curCastingSkill.IsCasting;
        }
    }
    #endregion
    #endregion

    
    public virtual bool CanAttack
    {
        get
        {
            // Attacks need a living, free character standing on the ground and not in a jump.
            return !this.IsDead && !this.IsStunned && !this.IsMezzed && !this.IsJumping && this.IsGrounded;
        }
    }

    public bool CanJump
    {
        get
        {
            // CanMove already covers stun and mezz; jumping also needs ground contact and no jump
            // in progress.
            return this.CanMove && !this.IsStunned && !this.IsMezzed  && !this.IsJumping && this.IsGrounded;
        }
    }

    #region Interactable Checks
    public override bool IsInteractable
    {
        get
        {
            // Dead characters fall back to the base value, since the replicated state may be gone.
            if (this.IsDead)
                return base.IsInteractable;

            return this.myMultiplayerComponent.state.Interactable;
        }
    }

    public override void setInteractable(bool b)
    {
        // The base value always changes; the replicated flag only while alive.
        base.setInteractable(b);
        if (this.IsDead)
            return;

        this.myMultiplayerComponent.state.Interactable = b;
    }
    #endregion

    #region Buffs
    protected List<BaseBuff> myBuffs;

    public int BuffCount
    {
        get
        {
            return this.myBuffs.Count;
        }
    }

    public BaseBuff getBuffFromList(int id)
    {
        // Index into the buff list; stepUpdate removes entries as it goes, so indices shift after
        // each removal.
        return this.myBuffs[id];
    }

    public BaseBuff findBuff(string buffname)
    {
        foreach (BaseBuff bb in myBuffs)
        {
            if (bb.Name == buffname)
                return bb;
        }

        return null;
    }

    public BaseBuff findBuff(int buffid)
    {
        foreach (BaseBuff bb in myBuffs)
        {
            if (bb.ID == buffid)
                return bb;
        }

        return null;
    }
    #endregion

    #region Base Commands

    /// <summary>
    /// Commands run each pre-update; m_addCommands and m_removeCommands hold pending changes so the
    /// list is not changed while it is being iterated.
    /// </summary>
    protected List<BaseCommand> myCommands;
    private List<BaseCommand> m_addCommands;
    private List<string> m_removeCommands;

    #endregion

    #region Move Animation Information

    /// <summary>
    /// m_targetForward is where the character wants to face; m_currentForward eases toward it in
    /// updateMovement and sets the transform rotation.
    /// </summary>
    private Vector3 m_currentForward, m_targetForward;

    /// <summary>
    /// Angle of the Controller
    /// </summary>
    private float m_myMoveAngle;

    public float CameraAngle
    {
        get
        {
            // The stored move angle, set by SetMoveTransformRotation and used by TransformMove to
            // turn local input into world space.
            return this.m_myMoveAngle;
        }
    }

    public Vector3 DirectionForward
    {
        get
        {
            return this.m_targetForward;
        }
    }

    /// <summary>
    /// Die Richtung in der der Player sich bewegt. Zero wenn kein Input gemacht wird.
    /// </summary>
    public Vector3 DirectionMoveForward
    {
        get
        {
            // Normalized accumulated move input for this frame, or zero when stepPreUpdate reset
            // it and nothing added to it.
            return myMultiplayerComponent.Move != Vector3.zero ? myMultiplayerComponent.Move.normalized : Vector3.zero;
        }
    }

    public Vector3 DirectionBackward
    {
        get
        {
            return -this.DirectionForward;
        }
    }

    public Vector3 DirectionRight
    {
        get
        {
            return Vector3.Cross(this.m_targetForward, Vector3.up);
        }
    }

    public Vector3 DirectionLeft
    {
        get
        {
            return -this.DirectionRight;
        }
    }

    /// <summary>
    /// Is Character in a fight?
    /// </summary>
    public virtual bool IsInFight
    {
        get
        {
            // myLastFightAgo grows each stepUpdate and setInFight resets it to 0. Awake starts it
            // at the threshold, so new characters begin out of fight.
            return myLastFightAgo < CGlobals.TIME_UNTIL_AFTERFIGHT;
        }
    }
    #endregion

    #region Attack Animation

    private bool m_isBaseAttacking;

    public bool IsBaseAttacking
    {
        get
        {
            return this.m_isBaseAttacking;
        }
        set
        {
            this.m_isBaseAttacking = value;
        }
    }

    public bool IsAttacking
    {
        get
        {
            // True for the replicated attack input of this frame or while the animation controller
            // plays an attack.
            return myMultiplayerComponent.Attack || (myAnimController != null && myAnimController.IsAttacking);
        }
    }

    /// <summary>
    ///  Die AttackDistance der Waffe    
    /// </summary>
    private float m_AttackDistance;

    public EWeaponType WeaponType
    {
        get
        {
            // None when no weapon is cached; on remote clients UpdateVisualGroup may cache a
            // placeholder weapon built from the visual style.
            return (m_myCurrentWeapon != null ? m_myCurrentWeapon.WeaponType : EWeaponType.None);
        }
    }

    private ItemWeapon m_myCurrentWeapon;

    public EOffhandType OffhandType
    {
        get
        {
            return (m_myCurrentOffhand != null ? m_myCurrentOffhand.OffhandType : EOffhandType.None);
        }
    }

    private ItemOffhand m_myCurrentOffhand;

    public float DamageValue
    {
        get
        {
            // Mean of the weapon's min and max damage, e.g. 10 and 20 give 15; reads the cached
            // weapon without a null check.
            return (this.m_myCurrentWeapon.MinDamage + this.m_myCurrentWeapon.MaxDamage) * 0.5f;
        }
    }

    protected virtual float DamageIncreaseModifier
    {
        get
        {
            return 1f;
        }
    }

    protected virtual float DamageReductionModifier
    {
        get
        {
            return 1f;
        }
    }

    protected virtual float DurabilityChanceModifier
    {
        get
        {
            return 1f;
        }
    }

    public float AttackSpeed
    {
        get
        {
            // A dead character or a missing stat yields the neutral speed 1.
            if (this.IsDead || this.myAttackSpeedStat == null)
                return 1f;

            return this.myAttackSpeedStat.Value;
        }
    }

    public int FactionID
    {
        get
        {
            if (this.IsDead)
                return 0;

            // 0 when dead or detached. canAttack treats equal IDs as the same faction, so
            // characters with faction 0 cannot hit each other.
            return this.BoltEntity.isAttached ? this.myMultiplayerComponent.state.FactionID : 0;
        }
        set
        {
            if (this.BoltEntity.isAttached)
                this.myMultiplayerComponent.state.FactionID = value;
        }
    }

    #endregion
    #endregion

    #region Variables

    #region Unity-Components

    #region Commands
    protected BaseAdapter myAdapter;
    protected MultiplayerLivingEntity myMultiplayerComponent;
    protected AnimationController myAnimController;
    #endregion

    #region Movement
    /// <summary>
    /// Colour components of all children, found in Awake; the colour methods tint every one of
    /// them.
    /// </summary>
    private CustomColor[] m_myMaterials;
    #endregion

    protected CharacterController myCharacterController;

    protected LivingCustomization myCustomization;
    #endregion

    #region Movement

    #region CharacterController Speed

    private float m_maxMoveSpeed;
    #endregion

    /// <summary>
    /// Chunk index at the last check; a change triggers a new checkCurrentChunk.
    /// </summary>
    private Uniblocks.Index m_lastChunkPosition;
    /// <summary>
    /// Seconds left to stay frozen while the chunk is unverified. Awake starts it at 1 so the
    /// character holds still until its chunk is known.
    /// </summary>
    private float m_stuckInChunk;

    #endregion

    #region UI

    public bool AlwaysHideHealthBar;

    #endregion

    #region Skills

    /// <summary>
    /// Seconds since the last fight action; see IsInFight.
    /// </summary>
    protected float myLastFightAgo;
    #endregion

    private FloatingBar m_healthBar;

    #region Collider

    /// <summary>
    /// One-element buffer reused by every ground ray, so the checks do not allocate; a single hit
    /// is enough to count as grounded.
    /// </summary>
    private RaycastHit[] m_tempGroundHits;
    #endregion

    #region Damage Handles
    protected string myProjectileEffect;
    #endregion

    /// <summary>
    /// Set only while OnDmgEvent subtracts health, so a death caused by that hit can pass it to
    /// EventManager.
    /// </summary>
    protected DamageEvent myLastDamage;

    #region Material Changes

    /// <summary>
    /// Seconds until a flash colour from addColor is reset.
    /// </summary>
    private float m_materialChangeTime = 0f;

    #endregion

    #endregion

    #region Constructor
    public Living()
        : base()
    {
        // All lists are created here, so the counts and lookups work before Init.
        this.myCommands = new List<BaseCommand>();
        this.m_addCommands = new List<BaseCommand>();
        this.m_removeCommands = new List<string>();

        this.mySkills = new List<LivingSkill>();

        this.myBuffs = new List<BaseBuff>();
    }

    #endregion

    #region Base-Constructions

    /// <summary>
    /// Must run after EntityAwake, because it needs the customization, the multiplayer component
    /// and the animation controller through changeEquipment.
    /// </summary>
    public virtual void Init(BaseStatCollection stats, ItemEquipmentContainer equipment)
    {
        this.myStats = stats;

        // Each cast throws InvalidCastException if the collection returns a different stat type
        // for that key.
        this.m_levelStat = (ModifiableStat)this.myStats.getStat(EStatType.Level);
        this.m_healthStat = (VitalStat)this.myStats.getStat(EStatType.Life);
        this.myHealthRegStat = (FormulaStat)this.myStats.getStat(EStatType.LifeReg);
        this.m_staminaStat = (VitalStat)this.myStats.getStat(EStatType.Stamina);
        this.myStaminaRegStat = (FormulaStat)this.myStats.getStat(EStatType.StaminaReg);
        this.m_manaStat = (VitalStat)this.myStats.getStat(EStatType.Mana);
        this.myManaRegStat = (FormulaStat)this.myStats.getStat(EStatType.ManaReg);
        this.m_adrenalineStat = (VitalStat)this.myStats.getStat(EStatType.Adrenaline);
        this.myAdrenalineRegStat = (FormulaStat)this.myStats.getStat(EStatType.AdrenalineReg);
        this.m_focusStat = (VitalStat)this.myStats.getStat(EStatType.Focus);
        this.myFocusRegStat = (FormulaStat)this.myStats.getStat(EStatType.FocusReg);

        this.myMoveSpeedStat = (FormulaStat)this.myStats.getStat(EStatType.Movespeed);
        this.myAttackSpeedStat = (FormulaStat)this.myStats.getStat(EStatType.Attackspeed);

        // Attached before the vital handlers are hooked, so equipment modifiers change max values
        // without triggering health updates or death checks.
        this.changeEquipment(equipment);

        this.m_healthStat.OnValueChange += this.OnUpdateHealth;
        this.m_healthStat.OnCurrentValueChange += this.OnUpdateHealth;

        this.m_staminaStat.OnValueChange += this.OnUpdateStamina;
        this.m_staminaStat.OnCurrentValueChange += this.OnUpdateStamina;

        // Adrenaline, focus and mana sync only for subclasses that enable them; health and stamina
        // are always hooked.
        if(this.hasAdrenaline)
        {
            this.m_adrenalineStat.OnValueChange += this.OnUpdateAdrenaline;
            this.m_adrenalineStat.OnCurrentValueChange += this.OnUpdateAdrenaline;
        }

        if (this.hasFocus)
        {
            this.m_focusStat.OnValueChange += this.OnUpdateFocus;
            this.m_focusStat.OnCurrentValueChange += this.OnUpdateFocus;
        }

        if (this.hasMana)
        {
            this.m_manaStat.OnValueChange += this.OnUpdateMana;
            this.m_manaStat.OnCurrentValueChange += this.OnUpdateMana;
        }

        // Fills health, stamina and, where enabled, mana and focus; adrenaline keeps its value.
        // The hooks above now fire and write the full values to the state.
        this.healFull();
    }
    #endregion

    #region UnityRuntimeMethods

    protected override void EntityAwake()
    {
        base.addEntityTag(CGlobals.ENTITYTAG_LIVING);
        // Without this registration the entity manager would never call EntityUpdate.
        base.markToReceiveUpdates();

        this.myCharacterController = GetComponent<CharacterController>();
        this.myMultiplayerComponent = GetComponent<MultiplayerLivingEntity>();
        this.myCustomization = GetComponent<LivingCustomization>();

        this.myAdapter = GetComponent<BaseAdapter>();

        // Current and target facing start aligned, so the first frames do not turn toward the zero
        // vector.
        this.m_targetForward = this.myTransform.forward;
        this.m_currentForward = m_targetForward;

        this.m_stuckInChunk = 1f;

        this.m_myMaterials = GetComponentsInChildren<CustomColor>();

        if (this.myAnimator != null)
        {
            // Reuses an AnimationController on the animator's object or adds one, then wires melee
            // hits to calcAttack and projectile frames to animProjectileCalc.
            this.myAnimController = this.getAnimationController(this.myAnimator.gameObject);
            this.myAnimController.Init(this.myAnimator, this);
            this.myAnimController.OnCloseRangeAttack += this.calcAttack;
            this.myAnimController.OnWeaponProjectile += this.animProjectileCalc;
        }

        this.m_healthBar = GetComponent<FloatingBar>();
        // Hidden at start; OnUpdateHealth shows it once health is below maximum.
        if (this.m_healthBar != null)
            this.m_healthBar.setVisible(false);

        // The multiplayer component raises this when a remote cast request arrives, so the owner
        // runs the same path as a local cast.
        this.myMultiplayerComponent.OnCastSkill += this.internCastSkill;
        
        LivingHelper.AddNameColorRefreshListener(this.updateNameColor);

        this.myLastFightAgo = CGlobals.TIME_UNTIL_AFTERFIGHT;
    }

    protected AnimationController getAnimationController(GameObject go)
    {
        AnimationController ac = go.GetComponent<AnimationController>();
        if (ac != null)
            return ac;

        // Adds the component only when the object has none.
        return go.AddComponent<AnimationController>();
    }

    protected override void EntityStart()
    {
        base.EntityStart();

        // Name colour needs the replicated entity, so it is set here and whenever LivingHelper
        // asks for a refresh.
        this.updateNameColor();
    }

    protected override void EntityDestroy()
    {
        // Only the server or a singleplayer game tears down AI and the GameObject.
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            if (this.myAdapter != null && this.myAdapter is AIAdapter)
                ((AIAdapter)this.myAdapter).Destroy();

            if (this.myStats != null)
            {
                // Unhooks health through the collection, since the cached field may have been
                // replaced by createStats.
                this.myStats.getStat<VitalStat>(EStatType.Life).OnValueChange -= this.OnUpdateHealth;
                this.myStats.getStat<VitalStat>(EStatType.Life).OnCurrentValueChange -= this.OnUpdateHealth;
            }

            if (this != null)
            {
                if (this.gameObject != null)
                {
                    // Networked entities must be destroyed through BoltNetwork so every peer drops
                    // them; others use a plain Unity Destroy.
                    if (this.myMultiplayerComponent != null && this.BoltEntity != null && this.BoltEntity.isAttached)
                    {
                        BoltNetwork.Destroy(this.gameObject);
                    }
                    else
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
        }

        // Runs on every peer, including clients, so no stale handlers remain.
        this.myMultiplayerComponent.OnCastSkill -= this.internCastSkill;

        LivingHelper.RemoveNameColorRefreshListener(this.updateNameColor);
    }

    /// <summary>
    /// Method for the Object Update, no base-call meant.
    /// </summary>
    public override void EntityUpdate()
    {
        this.stepPreUpdate();

        // Frozen characters, dead or stuck in an unloaded chunk included, still run commands and
        // the adapter but skip buffs, cast timers and regeneration.
        if (!this.IsFreezed)
            this.stepUpdate();
    }
    #endregion

    #region General Update

    private void stepPreUpdate()
    {
        // Frame input is cleared first; the adapter and commands below fill it again, and
        // updateMovement uses what they set.
        myMultiplayerComponent.Move = UnityEngine.Vector3.zero;
        myMultiplayerComponent.Jump = false;
        myMultiplayerComponent.Attack = false;

        // Pending commands get their owner and adapter before joining the live list, and joins run
        // before removals, so a command added and removed in the same frame is added, then
        // unloaded.
        foreach (BaseCommand bc in this.m_addCommands)
        {
            bc.Init(this, this.myAdapter);
            this.myCommands.Add(bc);
        }
        this.m_addCommands.Clear();

        foreach (string s in this.m_removeCommands)
        {
            BaseCommand bc = this.findCommandByName(s);
            if (bc != null)
            {
                bc.Unload();
                this.myCommands.Remove(bc);
            }
        }
        this.m_removeCommands.Clear();

        // Stuck in Chunk Check
        if (!this.IsInterior && GameVars.Session.IsServerOrSingleplayer)
        {
            // Counts the freeze timer down and rechecks the chunk when it expires; once the timer
            // is at zero, a change of chunk index also forces a check.
            if (this.m_stuckInChunk > 0f)
            {
                this.m_stuckInChunk -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
                if (this.m_stuckInChunk <= 0f)
                    this.checkCurrentChunk();
            }
            else if (this.m_lastChunkPosition == null || this.m_lastChunkPosition != this.ChunkPosition)
            {
                this.checkCurrentChunk();
            }
        }
        else if (this.m_stuckInChunk > 0f)
        {
            // Clients and interiors only count the timer down and never re-arm it, so the freeze
            // simply ends.
            this.m_stuckInChunk -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        }

        // Reset Material
        if (this.m_materialChangeTime > 0f)
        {
            // When the flash timer expires it is set to exactly 0, so the reset runs once.
            this.m_materialChangeTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
            if (this.m_materialChangeTime <= 0f)
            {
                this.m_materialChangeTime = 0f;
                this.resetColor();
            }
        }

        if (this.myAdapter != null)
            this.myAdapter.UpdateAdapter();

        // Execute Commands.
        foreach (BaseCommand bc in this.myCommands)
        {
            // Each command runs only when its requirement check passes this frame.
            if (bc.checkRequirement())
                bc.executeCommand();
        }
        
        this.updateStepName();
    }

    private void updateStepName()
    {
        // Are we playing?
        if (EntityManager.getCurrentPlayer() == null || this == EntityManager.getCurrentPlayer() || this.myCustomization == null)
            return;

        // Remote characters show their name only while closer to the local player than
        // MyNameDistance.
        float distance = UnityEngine.Vector3.Distance(this.Position, EntityManager.getCurrentPlayer().Position);

        this.myCustomization.SetShowName(distance < this.MyNameDistance);
    }

    protected virtual void updateNameColor()
    {
        if (this != null && this.NameText != null && this.myMultiplayerComponent != null && this.myMultiplayerComponent.entity.isAttached)
        {
            // Colour comes from LivingHelper comparing the local player with this character; the
            // checks skip destroyed or detached characters.
            this.NameText.color = LivingHelper.getNameColor(EntityManager.getCurrentPlayer(), this);
        }
    }

    private void checkCurrentChunk()
    {
        // Checks only run in game on the server or in singleplayer.
        if (!GameVars.Session.IsIngame || !GameVars.Session.IsServerOrSingleplayer)
            return;

        // Check if we're in chunks that don't work!
        if (this.Position.y < 0)
        {
            // A position below y 0 re-arms the freeze for a second and asks EntityManager to move
            // the character back.
            this.m_stuckInChunk = 1f;
            BaseManager<EntityManager>.Instance.correctEntityPosition(this);
        }

        // Records the chunk so later frames only recheck after it changes.
        this.m_lastChunkPosition = this.ChunkPosition;

        if (!ChunkManagerMP.HasLoadedChunkAt(this.m_lastChunkPosition))
        {
            // An unloaded chunk re-arms the one-second freeze, so the character waits and is
            // checked again.
            this.m_stuckInChunk = 1f;
            return;
        }
    }

    private void stepUpdate()
    {
        // Update Buffs

        for (int i = 0; i < this.myBuffs.Count; i++)
        {
            // Null or finished buffs are removed, and i is decremented so the buff that moved into
            // this index is examined too; each removal fires OnBuffListChanged.
            if (this.myBuffs[i] == null || this.myBuffs[i].Finished)
            {
                this.remBuff(i--);
                continue;
            }

            this.myBuffs[i].Update();
        }

        // Accumulates time since the last fight action, which drives IsInFight and the
        // regeneration rates.
        myLastFightAgo += BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        
        #region Cast Checks

        // The timer passes below zero once: if the cast is not marked finished, the skill's
        // effects apply on that frame, e.g. a duration of 1.5 s applies effects about 1.5 s after
        // setSkillAnimation.
        if (this.m_skillCastingTime >= 0f)
        {
            this.m_skillCastingTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;

            if (this.m_skillCastingTime < 0f && this.m_curCastingSkill != null && !this.m_skillCastingFinished)
                this.m_curCastingSkill.ApplyEffects();
        }
        else if (this.m_curCastingSkill != null && !this.myAnimController.IsCasting)
        {
            // After the timer has run out, the cast is cleared once the animation controller no
            // longer reports casting.
            this.stopSkillCasting();
        }
        
        #endregion
        
        #region Regeneration

        // Only the attached owner regenerates; the stat hooks then write the new values to the
        // replicated state.
        if (this.myMultiplayerComponent.entity != null && this.myMultiplayerComponent.entity.isAttached && this.myMultiplayerComponent.entity.isOwner)
            this.updateAllRegenerations();

        #endregion
    }

    protected override GameObject createEffectOnMe(string effect, float time, Vector3 position, Vector3 forward, bool parenting)
    {
        // Effects created on a living character are attached to its Bolt entity, or to no entity
        // once it is dead.
        return BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(effect, time, position, forward, !this.IsDead ? this.myMultiplayerComponent.entity : null, parenting);
    }

    #endregion

    #region Movement

    public void updateMovement(Vector3 move, Vector3 forward, bool jump)
    {
        // Frozen characters lose horizontal input, vertical speed and jump for this frame; gravity
        // is skipped below too.
        if (this.IsFreezed)
        {
            move = Vector3.zero;
            this.m_curVerticalSpeed = 0f;
            jump = false;
        }

        #region Input Things

        #region Check if Grounded

        if (this.hasComplexGroundCheck)
        {
            // The eight outer rays sit on a circle of the collider radius: four on the axes and
            // four diagonals at radius over root 2 per axis.
            float dividerRoot2 = Mathf.Sqrt(2f);
            // Grounded if any of nine downward rays hits; evaluation stops at the first hit.
            this.m_isGrounded = this.castForGroundedState(0f, 0f) ||

                this.castForGroundedState(this.ColliderRadius, 0f)                           ||
                this.castForGroundedState(0f, this.ColliderRadius)                           ||
                this.castForGroundedState(-this.ColliderRadius, 0f)                          ||
                this.castForGroundedState(0f, -this.ColliderRadius)                          ||

                this.castForGroundedState(this.ColliderRadius / dividerRoot2, this.ColliderRadius / dividerRoot2)    ||
                this.castForGroundedState(-this.ColliderRadius / dividerRoot2, this.ColliderRadius / dividerRoot2)   ||
                this.castForGroundedState(this.ColliderRadius / dividerRoot2, -this.ColliderRadius / dividerRoot2)   ||
                this.castForGroundedState(-this.ColliderRadius / dividerRoot2, -this.ColliderRadius / dividerRoot2);
        }
        else
        {
            // Subclasses that turn off the complex check use only the centre ray.
            this.m_isGrounded = this.castForGroundedState(0f, 0f);
        }

        #endregion

        // Speed is halved while attacking or using a skill and raised by 25 percent out of fight,
        // e.g. unit input at speed 4 gives 5 at rest, 4 in a fight, or 2 attacking in a fight.
        Vector3 newMoveVelocity = move * this.MaxMoveSpeed * ((!this.IsAttacking && !this.IsUsingSkill) ? 1f : 0.5f) * ((!this.IsInFight) ? 1.25f : 1f);

        if (this.m_isGrounded)
        {
            // Grounded characters keep at most -0.2 downward speed, so gravity does not build up
            // while standing.
            if (this.m_curVerticalSpeed < -0.2f)
                this.m_curVerticalSpeed = -0.2f;

            // A jump ends on landing only once the vertical speed is no longer upward, so the
            // take-off frame does not cancel it.
            if (this.m_isJumping && this.m_curVerticalSpeed <= 0f)
                this.m_isJumping = false;
        }
        else if (!this.IsFreezed)
        {
            // Adds doubled, scaled gravity each airborne frame, e.g. factor 1 and gravity -9.81
            // remove about 19.6 units per second every second.
            this.m_curVerticalSpeed += Living.InternGravityFactor * this.GravityFactor * Physics.gravity.y * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        }

        if (jump && this.CanJump)
        {
            // The jump sets the vertical speed to JumpPower after gravity was applied, so the jump
            // frame starts at full power.
            this.m_curVerticalSpeed = this.JumpPower;
            this.m_isJumping = true;
        }

        // Horizontal axes are clamped one by one to MaxVelocity, while the vertical part keeps the
        // computed speed.
        newMoveVelocity.x = Mathf.Clamp(newMoveVelocity.x, -this.MaxVelocity, this.MaxVelocity);
        newMoveVelocity.y = this.m_curVerticalSpeed;
        newMoveVelocity.z = Mathf.Clamp(newMoveVelocity.z, -this.MaxVelocity, this.MaxVelocity);

        // Moves halfway from the current to the target velocity on every call, e.g. a target of 5
        // from rest gives 2.5, then 3.75.
        this.CurVelocity = Vector3.Lerp(this.CurVelocity, newMoveVelocity, 0.5f);

        // Aim attack forward.
        if (move.x != 0f || move.z != 0f)
        {
            // Moving makes the character face its horizontal velocity.
            this.m_targetForward = new Vector3(this.CurVelocity.x, 0f, this.CurVelocity.z);
        }

        // Item Using Direction.
        if (forward.x != 0f || forward.z != 0f)
        {
            // An explicit forward input wins over the move direction for facing.
            this.m_targetForward = new Vector3(forward.x, 0f, forward.z);
        }

        // With no move and no forward input the previous target direction is kept.
        this.m_targetForward.Normalize();
        #endregion

        #region Final-Movement
        // The character controller handles collisions; the displacement is the velocity times the
        // in-game delta time.
        this.myCharacterController.Move(this.CurVelocity * BaseManager<SGTimeManager>.Instance.IngameDeltaTime);

        if (this.CanTurn)
        {
            // Eases a quarter of the way toward the target each call while turning is allowed;
            // otherwise the facing stays fixed.
            this.m_currentForward = Vector3.Lerp(this.m_currentForward, this.m_targetForward.normalized, 0.25f);
            this.myTransform.rotation = Quaternion.LookRotation(this.m_currentForward);
        }
        #endregion

        #region Final-Animation

        // Animations update on every movement call, also while frozen.
        this.myAnimController.UpdateAnims();
        #endregion
    }

    private bool castForGroundedState(float dx, float dz)
    {
        if (this.m_tempGroundHits == null)
            this.m_tempGroundHits = new RaycastHit[1];

        // Casts from half a unit above the feet down for 0.6, so the ground counts up to 0.1 below
        // the feet, ignoring triggers.
        return Physics.RaycastNonAlloc(new Vector3(this.Position.x + dx, this.Position.y + 0.5f, this.Position.z + dz), -Vector3.up, this.m_tempGroundHits, 0.6f, LayerHelper.AllWorldColliders, QueryTriggerInteraction.Ignore) > 0;
    }

    public void SetCameraToMe()
    {
        // Only parents the camera when an object tagged MainCamera with a CameraController exists.
        GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
        if (go != null)
        {
            CameraController cc = go.GetComponent<CameraController>();
            if (cc != null)
            {
                cc.parentTo(this);
            }
        }
    }

    public void createStats()
    {
        // Creates fresh vital stats outside any collection and hooks only health.
        this.m_healthStat = new VitalStat();
        this.m_staminaStat = new VitalStat();
        this.m_manaStat = new VitalStat();
        this.m_adrenalineStat = new VitalStat();
        this.m_focusStat = new VitalStat();

        this.m_healthStat.OnValueChange += this.OnUpdateHealth;
        this.m_healthStat.OnCurrentValueChange += this.OnUpdateHealth;
    }
    
    public void SetMove(Vector3 movement, bool localSpace)
    {
        // Replaces this frame's move input; Move adds to it.
        myMultiplayerComponent.Move = UnityEngine.Vector3.zero;

        Move(movement, localSpace);
    }

    public void Move(Vector3 movement, bool localSpace)
    {
        // Local-space input is rotated by the move angle, e.g. angle 90 turns (0,0,1) into
        // (1,0,0); several calls in one frame add up.
        myMultiplayerComponent.Move += localSpace ? TransformMove(movement) : movement;
    }

    public void SetMoveTransformRotation(float angle)
    {
        this.m_myMoveAngle = angle;
        // Also writes the replicated facing from the angle.
        myMultiplayerComponent.Forward = Quaternion.AngleAxis(this.m_myMoveAngle, Vector3.up) * Vector3.forward;
    }

    public Vector3 TransformMove(Vector3 move)
    {
        return Quaternion.AngleAxis(this.m_myMoveAngle, Vector3.up) * move;
    }

    public override void doTeleportation(Vector3 target, int regionID, string dungeonID, float rotation)
    {
        this.setPosition(target, regionID, dungeonID);
        // Teleports snap the facing at once instead of easing toward it.
        this.setRotation(rotation, true);

        if (this.OnTeleportation != null)
            this.OnTeleportation(this, null);
    }

    #region Rotation

    public override void setRotation(float rotation)
    {
        this.setRotation(Quaternion.AngleAxis(rotation, Vector3.up) * Vector3.forward, false);
    }

    public override void setRotation(Vector3 forward)
    {
        this.setRotation(forward, false);
    }

    public void setRotation(float rotation, bool forced)
    {
        this.setRotation(Quaternion.AngleAxis(rotation, Vector3.up) * Vector3.forward, forced);
    }

    public void setRotation(Vector3 forward, bool forced)
    {
        // A normal call only sets the replicated forward; a forced call also snaps current and
        // target facing and the transform.
        this.myMultiplayerComponent.Forward = forward;

        if (forced)
        {
            this.m_currentForward = myMultiplayerComponent.Forward;
            this.m_targetForward = this.m_currentForward;
            this.myTransform.rotation = Quaternion.LookRotation(this.m_currentForward);
        }
    }
    #endregion

    #region Jump
    public bool Jump()
    {
        if (!this.CanJump)
            return false;

        // Only raises the jump input; updateMovement performs the jump if CanJump still holds.
        myMultiplayerComponent.Jump = true;

        return true;
    }
    #endregion
    #endregion

    #region Attack

    #region Base-Method
    public bool inputAttack()
    {
        // Needs a cached weapon; the hit itself comes later from the animation event handled by
        // calcAttack.
        if (this.m_myCurrentWeapon == null || !this.CanAttack)
            return false;

        myMultiplayerComponent.Attack = true;
        return true;
    }

    private void calcAttack(object sender, MultiplierEventArgs args)
    {
        // Hits are computed only off clients and only while the attacker can still attack.
        if (GameVars.Session.IsClient || this.m_myCurrentWeapon == null || !this.CanAttack)
            return;

        // The weapon angle is halved to act as the half-width of the cone, e.g. a 90-degree weapon
        // accepts targets up to 45 degrees off forward.
        float weaponAngle = 0.5f * WeaponHelper.getAngle(this.m_myCurrentWeapon);
        Vector3 position = this.CenterPosition;
        float distance = this.getAttackDistance();

        // Zero reach, as without a known attack distance, hits nothing.
        if (distance == 0f)
            return;

        int max = 0;
        List<WorldEntity> targets = new List<WorldEntity>();
        // Searches one unit beyond the reach, and canAttack then does the exact horizontal check.
        Collider[] colls = Physics.OverlapSphere(position, 1 + distance, LayerHelper.OnlyEntities);
        foreach (Collider co in colls)
        {
            WorldEntity we = co.GetComponent<WorldEntity>();
            if (we != null)
            {
                if (!this.canAttack(we, weaponAngle, distance, position, true))
                    continue;

                targets.Add(we);
                this.addWeaponDamageToEntity(we, args.Multiplier);
                // At most three targets are hit per swing, in the order the physics query returned
                // them.
                if (++max >= 3)
                    break;
            }
        }

        // Good Attack
        this.OnAttacksCalced(targets);
    }

    /// <summary>
    /// Grants adrenaline once per swing when at least one target was a Living.
    /// </summary>
    protected virtual void OnAttacksCalced(List<WorldEntity> targets)
    {
        if (hasAdrenaline)
        {
            if (targets.Count > 0)
            {
                bool attackedHostile = false;
                foreach (WorldEntity we in targets)
                {
                    if (we is Living)
                    {
                        attackedHostile = true;
                        break;
                    }
                }

                if (attackedHostile)
                    AdrenalineStat.CurrentValue += CGlobals.STAT_ADRENALINE_PER_ATTACK;
            }
        }
    }

    protected bool canAttack(WorldEntity we, float angle, float distance, Vector3 position, bool testRaycast)
    {
        // Evading, dead and otherwise immune targets are rejected first.
        if (!we.CanReceiveDamage)
            return false;

        Living living = we as Living;
        // Equal faction IDs never hit each other, and this also excludes the attacker.
        if (living != null && living.FactionID == this.FactionID)
            return false;

        // Angles outside 0 to 360 skip the cone test.
        if (angle >= 0f && angle < 360f)
        {
            if (Vector2.Angle(new Vector2(DirectionForward.x, DirectionForward.z), new Vector2(we.Position.x - this.myTransform.position.x, we.Position.z - myTransform.position.z)) > angle)
                return false;
        }

        float dif_x = Mathf.Abs(this.myTransform.position.x - we.Position.x);
        float dif_z = Mathf.Abs(this.myTransform.position.z - we.Position.z);

        // Uses squared horizontal distance, so height is ignored, e.g. reach 3 rejects a target 2
        // across and 2.5 deep (10.25 over 9).
        if (dif_x * dif_x + dif_z * dif_z > distance * distance)
            return false;

        if (testRaycast)
        {
            Vector3 dir = we.CenterPosition - position;
            // Casts from the attack origin to the target's centre over the attack collider layers.
            RaycastHit[] hits = Physics.RaycastAll(position, dir, dir.magnitude, LayerHelper.AttackColliders, QueryTriggerInteraction.Ignore);
            if (hits != null && hits.Length > 0)
            {
                Collider col = we.GetComponent<Collider>();
                if (col != null)
                {
                    foreach (RaycastHit hit in hits)
                    {
                        // A hit counts as blocking when it lies outside the target's own collider,
                        // since ClosestPoint returns a point unchanged only when it is inside or
                        // on that collider.
                        if (we.GetComponent<Collider>().ClosestPoint(hit.point) != hit.point)
                            return false;
                    }
                }
                return true;
            }
        }

        return true;
    }

    #endregion

    public float getWeaponDamage()
    {
        // Damage is the boost stat of the weapon times the weapon's damage times the subclass
        // modifier, e.g. 1.2 times 15 times 1 gives 18.
        return this.myStats.getStat<FormulaStat>(this.m_myCurrentWeapon.DmgBoostStat).Value * this.m_myCurrentWeapon.getDamage() * this.DamageIncreaseModifier;
    }

    public float getWeaponDamage(ItemWeapon weapon)
    {
        return this.myStats.getStat<FormulaStat>(weapon.DmgBoostStat).Value * weapon.getDamage() * this.DamageIncreaseModifier;
    }

    #region Damage

    public void addWeaponDamageToEntity(WorldEntity we, float multiplier)
    {
        if (GameVars.Session.IsClient || this.IsDead)
            return;

        // Melee hits use the cached weapon's damage type and a plain damage hit number.
        this.addDamageToEntity(we, multiplier, this.m_myCurrentWeapon.DmgType, CUtils.EHitNumberType.Damage, this.m_myCurrentWeapon, null, null);
    }

    public void addDamageToEntity(WorldEntity we, float multiplier, EDamageType dmgType, CUtils.EHitNumberType hitType, ItemWeapon weapon, LivingSkill skill, BaseBuff buff)
    {
        // A missing weapon falls back to the cached one; with neither, nothing is dealt.
        if (weapon == null)
            weapon = this.m_myCurrentWeapon;

        if (GameVars.Session.IsClient || this.IsDead || weapon == null)
            return;

        DamageEvent de = new DamageEvent(this.getWeaponDamage(weapon) * multiplier, dmgType, this, weapon, skill, buff);
        
        if (this.OnRaiseDamage != null)
            this.OnRaiseDamage(this, new LivingRaiseDamageEventArgs(we, de));

        // Dealing damage puts the attacker in fight before the target processes the event.
        this.setInFight();
        we.ReceiveEvent(de);

        // Stops when no handler consumed the event.
        if (!de.IsUsed)
            return;

        this.OnProcessedDamageEvent(we, de);

        Living l = we as Living;

        if (l != null)
        {
            if (!de.IsCancelled)
            {
                if (l.BoltEntity != null)
                {
                    // A normal damage number becomes a crit number when OnDmgEvent added crit
                    // damage.
                    if (hitType == CUtils.EHitNumberType.Damage && de.CritDamage > 0f)
                        hitType = CUtils.EHitNumberType.CritDamage;

                    // Creates the hit number once with a null connection and once per Bolt
                    // connection.
                    CUtils.CreateHitNumber(null, this, l, CUtils.MathRound(de.FinalDamage), hitType);
                    foreach (BoltConnection bc in BoltNetwork.connections)
                        CUtils.CreateHitNumber(bc, this, l, CUtils.MathRound(de.FinalDamage), hitType);

                    if (!l.IsDead)
                    {
                        // Living targets get a got-hit event for everyone and the weapon's hit
                        // effect.
                        EventGotHit ev_got_hit = EventGotHit.Create(l.BoltEntity, Bolt.EntityTargets.Everyone);
                        ev_got_hit.Send();

                        if(weapon != null && !string.IsNullOrEmpty(weapon.HitEffect))
                            we.CreateEffectOnMe(weapon.HitEffect, false);
                    }
                }
            }
            else
            {
                string effect = string.Empty;

                // Maps the cancel reason to a text effect; other reasons show nothing.
                if (de.CancelReason == BaseEvent.ECancelReason.Damage_Evaded)
                    effect = "TextEvaded";
                else if (de.CancelReason == BaseEvent.ECancelReason.Damage_Parried)
                    effect = "TextParried";
                else if (de.CancelReason == BaseEvent.ECancelReason.Damage_Blocked)
                    effect = "TextBlocked";

                if (!String.IsNullOrEmpty(effect))
                {
                    // The text goes to the connection of the attacker if it is a Player, otherwise
                    // of the target if that is one.
                    Player sender = this as Player;
                    if (sender == null)
                        sender = l as Player;

                    if (sender != null)
                    {
                        BoltConnection bc = GameVars.Session.getConnectionFromPlayer(sender);
                        we.CreateEffectOnMeAndSendTo(bc, effect);
                    }
                }
            }
        }
        else if(!de.IsCancelled && weapon != null && !string.IsNullOrEmpty(weapon.HitEffect))
            we.CreateEffectOnMe(weapon.HitEffect, false);
    }

    public void OnGotHit()
    {
        // Flashes the base colour plus white for 0.1 s.
        this.addColor(Color.white, 0.1f);
    }

    protected virtual void OnProcessedDamageEvent(WorldEntity we, DamageEvent de)
    {
        // Only hits that were used and not cancelled grant adrenaline, and only against Living
        // targets.
        if (!de.IsUsed || de.IsCancelled)
            return;

        if (hasAdrenaline)
        {
            if (we is Living)
                AdrenalineStat.CurrentValue += CGlobals.STAT_ADRENALINE_PER_HIT;
        }
    }
    #endregion

    #region Projectile

    private void animProjectileCalc(object sender, MultiplierEventArgs args)
    {
        // Animation projectile frames fire the projectile chosen by the current equipment.
        this.calcProjectile(this.myProjectileEffect, args);
    }

    public BaseProjectile LaunchProjectile(float damage)
    {
        return this.LaunchProjectile(this.myProjectileEffect, damage);
    }

    public BaseProjectile LaunchProjectile(string projectilePrefab, float damage)
    {
        // The damage argument is passed on as the projectile multiplier.
        return this.calcProjectile(projectilePrefab, new MultiplierEventArgs(damage));
    }

    private BaseProjectile calcProjectile(string projectileEffect, MultiplierEventArgs args)
    {
        // Only off clients, with a weapon, a projectile prefab and the ability to attack.
        if (GameVars.Session.IsClient || this.m_myCurrentWeapon == null || string.IsNullOrEmpty(projectileEffect) || !this.CanAttack)
            return null;

        Vector3 projStart = this.Position + WeaponHelper.getProjectilePosition(this);
        Vector3 dir = this.calcProjectileDirection(projStart).normalized;



        // Spawns the projectile for all peers at the weapon's offset, facing the aimed direction.
        GameObject go = BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(projectileEffect, projStart, dir, this.myMultiplayerComponent.entity);
        if (go != null)
        {
            // The multiplier from the event goes to the projectile in Init.
            BaseProjectile proj = go.GetComponent<BaseProjectile>();
            proj.Init(this, args.Multiplier);
            return proj;
        }
        else
        {
            Debug.LogError("Projectile setup is not correct at '" + projectileEffect + "'-prefab!");
            return null;
        }
    }

    protected virtual Vector3 calcProjectileDirection(Vector3 projStart)
    {
        Vector3 dir = this.DirectionForward;
        // Ziel-Entity finden.
        List<WorldEntity> colls = new List<WorldEntity>();

        // Auto-aim: collects entities along the facing within a 3-unit-wide line and the weapon's
        // auto-aim range.
        List<WorldEntity> list = BaseManager<EntityManager>.Instance.getAllEntitiesInLine(this.Position, this.DirectionForward, WeaponHelper.getAutoAimDistance(this.m_myCurrentWeapon), 3f);

        foreach (WorldEntity col in list)
        {
            if (col == this)
                continue;

            // Candidates must lie within 15 degrees and pass the damage and faction checks,
            // without the line-of-sight test.
            if (!this.canAttack(col, 15f, WeaponHelper.getAutoAimDistance(this.m_myCurrentWeapon), this.Position, false))
                continue;

            colls.Add(col);
        }

        list.Clear( );

        if (colls.Count > 0)
        {
            for (int i = 0; i < colls.Count; i++)
            {
                Debug.DrawRay(projStart, colls[i].CenterPosition - projStart, i == 0 ? Color.red : Color.blue, 1f);
            }

            // Aims at the centre of the nearest candidate; with none, the facing stays, and the
            // caller normalizes either result.
            WorldEntity[] wes = EntityManager.sortListByDistance(colls, this.Position);
            dir = wes[0].CenterPosition - projStart;
        }

        return dir;
    }
    #endregion
    #endregion

    #region Base-Methods/Functions

    #region CharacterController Speed

    public float getAttackDistance()
    {
        // Scales reach by the x size, e.g. a reach of 2 at size 1.5 gives 3.
        return this.m_AttackDistance * this.myTransform.localScale.x;
    }
    #endregion

    #region Base-Command-Functions
    public void addCommand(BaseCommand bc)
    {
        if (bc == null)
            return;
        // Names already live or pending are rejected, so each name occurs only once.
        if (this.findCommandByName(bc.MyName) != null)
            return;

        this.m_addCommands.Add(bc);
    }

    public void remCommand(string command)
    {
        // Removals are queued once and only for names that exist live or pending; stepPreUpdate
        // unloads them.
        if (this.m_removeCommands.Contains(command))
            return;
        if (this.findCommandByName(command) == null)
            return;

        this.m_removeCommands.Add(command);
    }
    #endregion

    #region Skill-Functions

    #region Base-Methods
    public void addSkill(LivingSkill skill, bool sendUpdate)
    {
        // Null skills and duplicate IDs are ignored.
        if (skill == null || this.getSkill(skill.ID) != null)
            return;

        this.mySkills.Add(skill);
        skill.SetParent(this);

        if (sendUpdate && this.OnSkillListChanged != null)
            this.OnSkillListChanged(this, new SkillChangedEventArgs(true, skill.ID));
    }

    public bool remSkill(string id)
    {
        foreach (LivingSkill ls in mySkills)
        {
            if (ls.ID == id)
            {
                // Removal happens right before the return, so the foreach never continues over the
                // changed list.
                ls.SetParent(null);

                this.mySkills.Remove(ls);

                if (this.OnSkillListChanged != null)
                    this.OnSkillListChanged(this, new SkillChangedEventArgs(false, ls.ID));

                return true;
            }
        }

        return false;
    }

    public void removeAllSkills(bool update)
    {
        foreach (LivingSkill ls in mySkills)
        {
            ls.SetParent(null);
        }

        this.mySkills.Clear();

        // Fires with null args, unlike single removals.
        if (this.OnSkillListChanged != null && update)
            this.OnSkillListChanged(this, null);
    }
    #endregion
    #endregion

    public void updateLevel()
    {
        // Copies the replicated level into the local level stat.
        this.setLevel((ushort)this.myMultiplayerComponent.state.Level);
    }

    #region Default Base Informations Setter/Getter
    #region Name

    public virtual void setName(string name)
    {
        // Writes the name to the replicated state and the display; updateName reads it back from
        // the state.
        this.myMultiplayerComponent.state.Name = name;
        this.myCustomization.SetName(name);
    }

    public virtual void updateName()
    {
        this.myCustomization.SetName(this.myMultiplayerComponent.state.Name);
    }

    #endregion
    #region Buff-Put in

    public virtual void addBuff(BaseBuff buff)
    {
        // No duplicate check; the buff gets this character as parent.
        this.myBuffs.Add(buff);
        buff.SetParent(this);

        if (this.OnBuffListChanged != null)
            this.OnBuffListChanged(this, null);
    }
    #endregion

    #region Buff-Stopping
    /// <summary>
    /// Stoppt den Buff ruck zuck. Methode existiert für die Buffs, die das m_finished auf true haben.
    /// </summary>
    /// <param name="id"></param>
    public void stopBuff(int id)
    {
        // Cancels a buff before removing it; remBuff removes without cancelling.
        if (this.myBuffs[id] != null)
            this.myBuffs[id].CancelBuff();

        this.myBuffs.RemoveAt(id);

        if (this.OnBuffListChanged != null)
            this.OnBuffListChanged(this, null);
    }

    public void remBuff(int id)
    {
        this.myBuffs.RemoveAt(id);

        if (this.OnBuffListChanged != null)
            this.OnBuffListChanged(this, null);
    }
    public void remBuff(BaseBuff bb)
    {
        this.myBuffs.Remove(bb);

        if (this.OnBuffListChanged != null)
            this.OnBuffListChanged(this, null);
    }
    #endregion
    #endregion

    #region Movement
    /// <summary>
    /// Wird von Skills verwendet
    /// </summary>
    /// <param name="f"></param>
    public void setMaxVelocity(float f)
    {
        this.MaxVelocity = f;
    }

    public void setMoveSpeed(float f)
    {
        this.MaxMoveSpeed = f;
    }

    public void setJumpHeight(float height)
    {
        // Launch speed for a given height under the doubled gravity of updateMovement, e.g. height
        // 1 with gravity -9.81 and factor 1 gives sqrt(39.24), about 6.26. It is not recomputed
        // when the gravity factor changes later.
        this.JumpPower = Mathf.Sqrt(-4f * this.GravityFactor * Physics.gravity.y * height);
    }

    public void setGravityFactor(float factor)
    {
        // Ignored while dead, see GravityFactor.
        this.GravityFactor = factor;
    }
    #endregion

    #region Game-Data

    #region Main-Stats

    public void healFull()
    {
        this.HealthStat.SetValueCurrentToMax();
        this.StaminaStat.SetValueCurrentToMax();
        if(this.hasMana)
            this.ManaStat.SetValueCurrentToMax();
        if(this.hasFocus)
            this.FocusStat.SetValueCurrentToMax();
    }

    #endregion

    #region Color
    public void setBaseColor(Color c)
    {
        this.myMultiplayerComponent.Color = c;
    }

    public void updateColor()
    {
        foreach (CustomColor cc in this.m_myMaterials)
        {
            // Sets the base colour on each material and clears any flash.
            cc.setColor(this.myMultiplayerComponent.Color);
        }

        this.resetColor();
    }

    public void addColor(Color c, float time)
    {
        // Adds the flash colour to each channel of the base colour and keeps its alpha, e.g. base
        // (0.5, 0.2, 0.2) plus white gives (1.5, 1.2, 1.2).
        Color addColor = new Color(this.myMultiplayerComponent.Color.r + c.r, this.myMultiplayerComponent.Color.g + c.g, this.myMultiplayerComponent.Color.b + c.b, this.myMultiplayerComponent.Color.a);

        foreach (CustomColor cc in this.m_myMaterials)
        {
            cc.setFlashColor(addColor);
        }

        // stepPreUpdate restores the base colour when this runs out.
        this.m_materialChangeTime = time;
    }

    public void resetColor()
    {
        foreach (CustomColor cc in this.m_myMaterials)
        {
            cc.setFlashColor(this.myMultiplayerComponent.Color);
        }
    }
    #endregion
    #region Size

    public void setSize(float size)
    {
        myTransform.localScale = size * UnityEngine.Vector3.one;
        // Local scale and replicated size are both set; updateSize applies the replicated size,
        // while resetSize changes only the local scale.
        this.myMultiplayerComponent.state.Size = size;
    }

    public void updateSize()
    {
        myTransform.localScale = this.myMultiplayerComponent.state.Size * UnityEngine.Vector3.one;
    }

    public virtual void updateDeadState()
    { 
        // Nothing
    }
    public void resetSize()
    {
        this.myTransform.localScale = new Vector3(1f, 1f, 1f);
    }
    #endregion
    #region Command-Things

    public void setCommandCooldown(string command, float cooldown)
    {
        BaseCommand bc = this.findCommandByName(command);
        if (bc != null)
            bc.setCooldown(cooldown);
    }

    public BaseCommand getCommand(string command)
    {
        return this.findCommandByName(command);
    }
    #endregion

    #region Fight-Things

    public void setInFight()
    {
        // Zero means in fight until the after-fight threshold passes again.
        myLastFightAgo = 0.0f;
    }
    #endregion

    #region Spells

    #region Basic-Methods

    public bool castSkill(string id, Vector3 GT)
    {
        // Only one skill at a time; a refused cast returns false.
        if (this.IsUsingSkill)
            return false;

        if (GT == Vector3.zero)
        {
            // With no target given, aims one unit ahead in the move direction, or in the facing
            // when not moving.
            if (myMultiplayerComponent.Move != Vector3.zero)
                GT = this.Position + this.DirectionMoveForward;
            else
                GT = this.Position + this.DirectionForward;
        }

        // Non-owners forward the request to the owner and also run it locally.
        if(!this.myMultiplayerComponent.entity.isOwner)
        {
            EventCastSkill ev = EventCastSkill.Create(this.myMultiplayerComponent.entity, Bolt.EntityTargets.OnlyOwner);
            ev.ID = id;
            ev.GT = GT;
            ev.Send();
        }

        // Returns true even if no skill with this ID exists.
        this.internCastSkill(id, GT);
        return true;
    }

    private void internCastSkill(string id, Vector3 GT)
    {
        if (this.IsUsingSkill)
            return;

        LivingSkill ls = this.getSkill(id);

        // Unknown IDs are ignored; the skill decides in TryCast whether it can cast.
        if(ls != null)
            ls.TryCast(GT);
    }

    public void setSkillAnimation(LivingSkill spell, int animID, float duration)
    {
        // Starts a cast: the duration becomes the countdown in stepUpdate, which applies the
        // effects when it runs out.
        this.m_curCastingSkill = spell;
        this.SkillSpellAnimID = animID;
        this.m_skillCastingTime = duration;
        this.m_skillCastingFinished = false;
        this.myAnimController.CastAnim();
    }

    public void executeAnimation()
    {
        // Marks the cast as finished and leaves 0.5 s before the timer expires, so stepUpdate ends
        // the cast later without applying the effects again.
        this.m_skillCastingFinished = true;
        this.m_skillCastingTime = 0.5f;
        this.myAnimController.SkillAnim();
    }

    /// <summary>
    /// Stoppt das Skill-Casten augenblicklich und loscht die SpellAnim-ID.
    /// </summary>
    public void stopSkillCasting()
    {
        // The timer goes to -1 so stepUpdate does not apply effects; DoInterrupt runs for whatever
        // skill is current.
        this.SkillSpellAnimID = 0;
        this.m_skillCastingTime = -1f;
        this.m_skillCastingFinished = false;
        if (this.m_curCastingSkill != null)
            this.m_curCastingSkill.DoInterrupt();

        this.m_curCastingSkill = null;
    }
    #endregion

    #endregion

    #region Stat
    public BaseStat getStat(EStatType stat)
    {
        return this.myStats.getStat(stat);
    }
    #endregion

    #region Inventory
    /// <summary>
    /// Adds an item to the entities directly. Not on the floor.
    /// </summary>
    /// <param name="item"></param>
    public virtual bool receiveItem(CountedItem item, ECauseReason reason)
    {
        // Base characters accept no items; subclasses can override.
        return false;
    }
    #endregion

    #region Kill
    public void KillMe()
    {
        // No damage event is recorded, so EventManager receives a null cause.
        this.myLastDamage = null;
        this.internDie();
    }

    protected void internDie()
    {
        // Set first so the stat handlers and the gravity setter stop acting during the death
        // sequence.
        this.IsDead = true;

        this.CreateEffectOnMe("LivingDie", false);

        this.OnDiePreEvent();
        // Notify EventManager.
        BaseManager<EventManager>.Instance.LivingDie(this, this.myLastDamage);

        this.OnDie();
    }

    protected virtual void OnDiePreEvent()
    {
    }

    protected virtual void OnDie()
    {
        // Destroys the character, then raises OnDieEvent.
        this.DestroyMe();

        if (this.OnDieEvent != null)
            this.OnDieEvent(this, null);
    }
    #endregion
    #endregion
    #endregion

    #region Damage / Heal

    public override void OnDmgEvent(DamageEvent de)
    {
        base.OnDmgEvent(de);

        // Skips events that the base class or another handler already used or cancelled.
        if (de.IsUsed || de.IsCancelled)
            return;

        // 1 means no reduction; only hits from a Living sender change it.
        float resistence = 1.0f; /// Base resistence
        float damage = de.DamageAmount;
        float critValue = 0f;

        Living living = de.Sender as Living;
        if (living != null)
        {
            // Avoids
            float avoidChance = this.myStats.getStat<FormulaStat>(EStatType.Evade).Value;

            // Avoid Bonus
            avoidChance *= WeaponHelper.getEvadeChanceMultiplier(de.Weapon);

            // Evade chance is capped at 50 percent, e.g. a stat of 0.3 with a weapon multiplier of
            // 2 gives 0.5.
            avoidChance = Mathf.Min(0.5f, avoidChance);

            if (avoidChance > 0.0f && UnityEngine.Random.value < avoidChance)
            {
                de.setUsed();
                de.setCancelled(BaseEvent.ECancelReason.Damage_Evaded);
                return;
            }

            // After a failed evade the attacker's weapon is checked for wear.
            living.Equipment.checkDurabilityReduceWeapon();

            // Parry Check
            avoidChance = this.myStats.getStat<FormulaStat>(EStatType.Parry).Value;
            // Parry chance depends on the defender's weapon and the attacker's weapon and is
            // capped at 50 percent; a parry checks the defender's weapon for wear.
            avoidChance *= WeaponHelper.getModifierForChanceToParry(this.m_myCurrentWeapon);
            avoidChance *= WeaponHelper.getParryChanceMultiplier(de.Weapon);
            avoidChance = Mathf.Min(0.5f, avoidChance);
            if (avoidChance > 0f && UnityEngine.Random.value < avoidChance)
            {
                this.Equipment.checkDurabilityReduceWeapon();

                de.setUsed();
                de.setCancelled(BaseEvent.ECancelReason.Damage_Parried);
                return;
            }

            // Block Check

            avoidChance = 0f;
            // Blocking needs a shield in the offhand and is capped at 70 percent.
            if (this.Equipment.hasEquippedOffhand(EOffhandType.Shield))
                avoidChance = this.myStats.getStat<FormulaStat>(EStatType.Block).Value;

            avoidChance = Mathf.Min(0.7f, avoidChance);
            if (avoidChance > 0f && UnityEngine.Random.value < avoidChance)
            {
                this.Equipment.checkDurabilityReduceOffhand();

                float blockValue = this.myStats.getStat<FormulaStat>(EStatType.BlockValue).Value;

                // A block removes the block value; the hit is cancelled only when nothing is left,
                // e.g. 12 damage against a block value of 15.
                damage -= blockValue;

                if (damage <= 0)
                {
                    Debug.Log(this + " blocked the last attack!");

                    de.setUsed();
                    de.setCancelled(BaseEvent.ECancelReason.Damage_Blocked);
                    return;
                }
            }

            // Defense Check
            if (de.DamageType == EDamageType.Physical)
            {
                // Defense is read with the attacker's level, and resistance is one minus it, e.g.
                // defense 0.25 gives 0.75.
                resistence = 1.0f - this.myStats.getStat<FormulaStat>(EStatType.DefensePhysical).getValueWithLevel(living.LevelStat);
            }
            else if (de.DamageType == EDamageType.Magical)
            {
                resistence = 1.0f - this.myStats.getStat<FormulaStat>(EStatType.DefenseMagical).getValueWithLevel(living.LevelStat);
            }

            // The crit roll uses the attacker's stats and adds a share of the damage after
            // blocking, e.g. 20 damage with crit damage 0.5 adds 10.
            if (UnityEngine.Random.value < (living.myStats.getStat<FormulaStat>(EStatType.CritChance).Value))
            {
                critValue = damage * living.myStats.getStat<FormulaStat>(EStatType.CritDamage).Value;
            }
        }

        // Final damage is at least 1, e.g. (20 + 10) times 0.75 gives 22.5.
        float finalDamage = Mathf.Max(1.0f, (damage + critValue) * resistence);

        // Armour wear uses the subclass modifier, halved below level 5.
        this.Equipment.checkDurabilityReduceEquipment(this.DurabilityChanceModifier * (this.Level >= 5 ? 1f : 0.5f));

        de.FinalDamage = finalDamage;
        de.DefenseFactor = resistence;
        de.CritDamage = critValue;
        // Flags are checked again after makeFinal, and the subclass reduction applies only
        // afterwards.
        de.makeFinal();

        if (de.IsUsed || de.IsCancelled)
            return;

        de.FinalDamage *= this.DamageReductionModifier;

        // Finally make Damage.
        de.setUsed();
        // myLastDamage is set only for this subtraction, so a death triggered by it through
        // OnUpdateHealth reports this hit.
        this.setInFight();
        this.myLastDamage = de;

        this.HealthStat.CurrentValue -= de.FinalDamage;

        this.myLastDamage = null;
    }

    public override void OnRecoverEvent(RecoverEvent he)
    {
        base.OnRecoverEvent(he);

        if (he.IsUsed || he.IsCancelled)
            return;

        VitalStat vs = this.getVitalStat(he.VitalType);
        // Caps the recover at what is missing, e.g. 90 of 100 with 25 to recover gives 10.
        he.MaxPossibleHeal = vs.missingToFull;

        he.FinalRecover = Mathf.Min(he.MaxPossibleHeal, he.RecoverAmount);
        he.makeFinal();

        if (he.IsUsed || he.IsCancelled)
            return;

        // Heal numbers appear only for health on the server, once locally and once per connection.
        if (GameVars.Session.IsServer && he.VitalType == EVitalType.Health)
        {
            CUtils.CreateHitNumber(null, he.Sender, this, CUtils.MathRound(he.FinalRecover), CUtils.EHitNumberType.Heal);
            foreach (BoltConnection bc in BoltNetwork.connections)
                CUtils.CreateHitNumber(bc, he.Sender, this, CUtils.MathRound(he.FinalRecover), CUtils.EHitNumberType.Heal);
        }

        vs.CurrentValue += he.FinalRecover;

        // Finally
        he.setUsed();
    }

    private VitalStat getVitalStat(EVitalType vitalType)
    {
        // Null for any other vital type.
        if (vitalType == EVitalType.Health)
            return this.HealthStat;
        if (vitalType == EVitalType.Stamina)
            return this.StaminaStat;
        if (vitalType == EVitalType.Adrenaline)
            return this.AdrenalineStat;
        if (vitalType == EVitalType.Focus)
            return this.FocusStat;
        if (vitalType == EVitalType.Mana)
            return this.ManaStat;

        return null;
    }
    #endregion

    #region Internals
    private BaseCommand findCommandByName(string s)
    {
        // Searches live commands, then pending ones, so queued additions count as present.
        for (int i = 0; i < this.myCommands.Count; i++)
        {
            if (this.myCommands[i].MyName == s)
                return this.myCommands[i];
        }

        for (int i = 0; i < this.m_addCommands.Count; i++)
        {
            if (this.m_addCommands[i].MyName == s)
                return this.m_addCommands[i];
        }

        return null;
    }

    #region OnStatUpdate

    private void OnUpdateHealth(object stat, EventArgs args)
    {
        if (this.IsDead)
            return;

        VitalStat vStat = stat as VitalStat;

        if (vStat == null)
            return;

        if (this.m_healthBar != null)
        {
            // Health bar shows current over max and only while below maximum, unless
            // AlwaysHideHealthBar is set.
            this.m_healthBar.setValue(vStat.CurrentValue / vStat.Value);
            this.m_healthBar.setVisible(vStat.CurrentValue < vStat.Value && !this.AlwaysHideHealthBar);
        }

        // The owner writes health to the state and dies when current health equals 0.
        if (BoltEntity.isOwner)
        {
            this.myMultiplayerComponent.state.MaxHealth = vStat.Value;
            this.myMultiplayerComponent.state.Health = vStat.CurrentValue;

            if (vStat.CurrentValue == 0)
                internDie();
        }

        this.OnUpdateHealth(vStat);
    }

    protected virtual void OnUpdateHealth(VitalStat stat)
    {
    }

    private void OnUpdateStamina(object stat, EventArgs args)
    {
        if (this.IsDead)
            return;

        VitalStat vStat = stat as VitalStat;

        if (vStat == null)
            return;

        // Owners replicate stamina; the virtual hook then runs on every peer.
        if (BoltEntity.isOwner)
        {
            this.myMultiplayerComponent.state.MaxStamina = vStat.Value;
            this.myMultiplayerComponent.state.Stamina = vStat.CurrentValue;
        }

        this.OnUpdateStamina(vStat);
    }

    protected virtual void OnUpdateStamina(VitalStat stat)
    {
    }

    private void OnUpdateAdrenaline(object stat, EventArgs args)
    {
        if (this.IsDead || !this.hasAdrenaline)
            return;

        VitalStat vStat = stat as VitalStat;

        if (vStat == null)
            return;

        if (BoltEntity.isOwner)
        {
            // Owners replicate adrenaline; ignored unless the subclass has adrenaline.
            this.myMultiplayerComponent.state.MaxAdrenaline = vStat.Value;
            this.myMultiplayerComponent.state.Adrenaline = vStat.CurrentValue;
        }

        this.OnUpdateAdrenaline(vStat);
    }

    protected virtual void OnUpdateAdrenaline(VitalStat stat)
    {
    }

    private void OnUpdateFocus(object stat, EventArgs args)
    {
        if (this.IsDead || !this.hasFocus)
            return;

        VitalStat vStat = stat as VitalStat;

        if (vStat == null)
            return;

        if (BoltEntity.isOwner)
        {
            // Owners replicate focus; ignored unless the subclass has focus.
            this.myMultiplayerComponent.state.MaxFocus = vStat.Value;
            this.myMultiplayerComponent.state.Focus = vStat.CurrentValue;
        }

        this.OnUpdateFocus(vStat);
    }

    protected virtual void OnUpdateFocus(VitalStat stat)
    {
    }

    private void OnUpdateMana(object stat, EventArgs args)
    {
        if (this.IsDead || !this.hasMana)
            return;

        VitalStat vStat = stat as VitalStat;

        if (vStat == null)
            return;

        if (BoltEntity.isOwner)
        {
            // Owners replicate mana; ignored unless the subclass has mana.
            this.myMultiplayerComponent.state.MaxMana = vStat.Value;
            this.myMultiplayerComponent.state.Mana = vStat.CurrentValue;
        }

        this.OnUpdateMana(vStat);
    }

    protected virtual void OnUpdateMana(VitalStat stat)
    {
    }
    #endregion

    #region OnInventoryUpdate

    private void EquipmentInventoryChanged(object sender, InventoryChangedEventArgs args)
    {
        // A main-hand item that is not an ItemWeapon leaves no cached weapon; the attack distance
        // only changes when a weapon is found.
        this.m_myCurrentWeapon = this.Equipment.getEquipment(EEquipmentSlot.MainHand) as ItemWeapon;
        if (this.m_myCurrentWeapon != null)
        {
            this.m_AttackDistance = WeaponHelper.getAttackDistance(this.m_myCurrentWeapon);
        }

        this.m_myCurrentOffhand = this.Equipment.getEquipment(EEquipmentSlot.OffHand) as ItemOffhand;

        this.myProjectileEffect = EquipmentDataHelper.getProjectileFor(this.m_myCurrentWeapon, this.Equipment);

        // The visual group is replicated for other peers, which apply it through
        // UpdateVisualGroup.
        this.myMultiplayerComponent.state.VisualGroup = this.Equipment.getVisualGroup();
    }

    protected virtual void EquipmentDurabilityChanged(object sender, InventoryChangedEventArgs args)
    {
    }

    public void UpdateVisualGroup(VisualEquipmentToken group)
    {
        this.myCustomization.UpdateVisualSlots(group);

        // Remote clients that do not control this character build placeholder weapon and offhand
        // items from the visual style, so weapon and offhand types can drive animations.
        if (GameVars.Session.IsClient && !this.meIsControlling)
        {
            EWeaponType mainhand = this.myCustomization.getMainhandStyleType();
            if (mainhand != EWeaponType.None)
                this.m_myCurrentWeapon = new ItemWeapon(string.Empty, 0, 0, 0, 0, EItemRarity.Common, mainhand, EDamageType.Generic, string.Empty, ItemWeapon.EItemAttackStat.Melee, 0f);

            EOffhandType offhand = this.myCustomization.getOffhandStyleType();
            if (offhand != EOffhandType.None)
                this.m_myCurrentOffhand = new ItemOffhand(string.Empty, 0, 0, 0, 0, EItemRarity.Common, offhand);
        }

        // Animations are refreshed after the visual slots and any placeholder items change.
        this.myAnimController.refreshAnimationController();
    }
    #endregion

    public float getHelperAttribute(EHelperAttribute attribute)
    {
        return this.getHelperAttribute(attribute, this.Equipment);
    }

    public float getHelperAttribute(EHelperAttribute attribute, ItemEquipmentContainer container)
    {
        ItemEquipmentContainer currentContainer = null;
        // For another container the equipment is swapped in without the setter, so no events,
        // customization or cached weapon change, and vital stats are frozen until the swap back.
        if (container != this.Equipment)
        {
            currentContainer = this.Equipment;

            this.myStats.FreezeVitalStats();

            // changeEquipment
            this.m_myEquipment.ModifierGroup.Clear();
            this.m_myEquipment = container;
            this.m_myEquipment.setLiving(this);
            this.m_myEquipment.ModifierGroup.ApplyModifier(this.myStats);
            this.m_myEquipment.refreshModifier();
        }

        float result = 0f;

        // Reads the weapon of the container asked about, not the current one.
        ItemWeapon weapon = (ItemWeapon)container.getEquipment(EEquipmentSlot.MainHand);

        if (attribute == EHelperAttribute.Damage && weapon != null)
        {
            float baseDmg = this.myStats.getStat<FormulaStat>(weapon.DmgBoostStat).Value * (weapon.MinDamage + weapon.MaxDamage) / 2f;
            float critDmg = this.myStats.getStat<FormulaStat>(EStatType.CritDamage).Value;
            float critChance = this.myStats.getStat<FormulaStat>(EStatType.CritChance).Value;

            // Expected damage: average hit times boost times crit factor times attack speed, e.g.
            // boost 1.2, 10-20 damage, crit 0.1 times 0.5, speed 1 give 18.9.
            result = (1f + (critChance * critDmg)) * baseDmg * this.myStats.getStat<FormulaStat>(EStatType.Attackspeed).Value;
        }
        else if (attribute == EHelperAttribute.Toughness)
        {
            // Toughness is life over averaged resistance times the cube of the non-parry chance,
            // e.g. 200 life, defenses 0.2 and 0.1, parry 0.1 give about 322.8.
            float resistance = 1f - (this.myStats.getStat<FormulaStat>(EStatType.DefensePhysical).getValueWithLevel(this.LevelStat) + this.myStats.getStat<FormulaStat>(EStatType.DefenseMagical).getValueWithLevel(this.LevelStat)) / 2f;

            float parry = (1f - this.myStats.getStat<FormulaStat>(EStatType.Parry).Value);
            float eDmg = parry * parry * parry;

            result = this.myStats.getStat<VitalStat>(EStatType.Life).Value / (resistance * (eDmg));
        }

        #region changeEquipmentBack

        // The original container and its modifiers are restored before vital stats are unfrozen.
        if (currentContainer != null)
        {
            this.m_myEquipment.ModifierGroup.Clear();
            this.m_myEquipment = currentContainer;
            this.m_myEquipment.ModifierGroup.ApplyModifier(this.myStats);
            this.m_myEquipment.refreshModifier();

            this.myStats.UnfreezeVitalStats();
        }

        #endregion
        // Rounded to one decimal.
        return (float)System.Math.Round(result, 1);
    }

    #region Regeneration Methods

    protected virtual void updateAllRegenerations()
    {
        // Does nothing before Init has set the stat collection.
        if (this.myStats == null)
            return;

        if (!this.HealthStat.isMax)
            this.updateHealthRegen();

        if (!this.StaminaStat.isMax)
            this.updateStaminaRegen();

        // Mana does not regenerate while a skill is in use.
        if (this.hasMana && !this.ManaStat.isMax && !this.IsUsingSkill)
            this.updateManaRegen();

        if (this.hasAdrenaline)
        {
            // Adrenaline fades out of fight until zero; in a fight it rises only with a positive
            // regeneration stat and until full.
            if ((!this.IsInFight && !this.AdrenalineStat.isZero) || this.IsInFight && !this.AdrenalineStat.isMax && this.myAdrenalineRegStat.Value > 0f)
                this.updateAdrenalineRegen();
        }

        if (this.hasFocus && !this.FocusStat.isMax)
            this.updateFocusRegen();
    }

    protected virtual void updateHealthRegen()
    {
        // Out of fight adds 2 percent of max per second plus a tenth of the regen stat, e.g. max
        // 200 and regen 10 give 5 per second, 1 in a fight.
        this.HealthStat.CurrentValue += 
            ((!this.IsInFight ? (0.02f * this.HealthStat.Value) : 0f) + this.myHealthRegStat.Value * 0.1f) * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    }

    protected virtual void updateStaminaRegen()
    {
        VitalStat stamina = this.StaminaStat;
        // The regen stat is scaled by 0.75 in fight and 0.5 while moving, e.g. 10 becomes 3.75
        // while fighting and moving.
        stamina.CurrentValue += this.myStaminaRegStat.Value * ((!this.IsInFight ? 1f : 0.75f) * ((!this.IsMoving) ? 1f : 0.5f)) * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    }

    protected virtual void updateManaRegen()
    {
        // Out of fight adds 2 percent of max per second; the regen stat counts at a fifth.
        this.ManaStat.CurrentValue +=
            ((!this.IsInFight ? (0.02f * this.ManaStat.Value) : 0f) + this.myManaRegStat.Value * 0.2f) * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    }

    protected virtual void updateAdrenalineRegen()
    {
        // In a fight the regen stat adds adrenaline; out of fight the fade-off constant removes it
        // per second.
        if (this.IsInFight)
            this.AdrenalineStat.CurrentValue += this.myAdrenalineRegStat.Value * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        else
            this.AdrenalineStat.CurrentValue -= CGlobals.STAT_ADRENALINE_FADEOFF * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    }

    protected virtual void updateFocusRegen()
    {
        this.FocusStat.CurrentValue += this.myFocusRegStat.Value * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    }
    #endregion

    #endregion

    #region IBehaviour Base Methods

    public override void SetBoltScope(BoltConnection bc, bool b)
    {
        // Each Bolt call is skipped when the character has no Bolt entity.
        if (this.BoltEntity == null)
            return;

        this.BoltEntity.SetScope(bc, b);
    }

    public override void SetBoltIdle(BoltConnection bc, bool b)
    {
        if (this.BoltEntity == null)
            return;

        this.BoltEntity.Idle(bc, b);
    }

    public override void SetBoltFreeze(bool b)
    {
        if (this.BoltEntity == null)
            return;

        this.BoltEntity.Freeze(b);
    }
    #endregion
}
