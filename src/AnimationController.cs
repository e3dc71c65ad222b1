/*
 * Drives a character's combat visuals from its Animator and relays animation clip events to game
 * code. Init stores the animator and its starting controller, then attaches a weapon trail to the
 * first main-hand sword marker. Each Update reads the state tags on animator layers 2 and 3 to
 * derive IsAttacking and IsCasting, which in turn switch the melee and skill trails on and off.
 * UpdateAnims copies the Living's movement and combat values into the networked entity state. The
 * private event receivers either raise the public handlers or spawn effects. All instances share
 * one lazily loaded trail prefab array.
 */
using UnityEngine;
using System;

public class AnimationController : MonoBehaviour {

    /// <summary>
    /// Shared by every instance and filled once by initTrails. Index 0 is loaded from
    /// "Trails/White", 1 from "Trails/Red" and 2 from "Trails/KnightSkills".
    /// </summary>
    private static GameObject[] TrailPrefabs;

    public bool IsAttacking { get; private set; }
    public bool IsCasting { get; private set; }
    public EventHandler<MultiplierEventArgs> OnCloseRangeAttack;
    public EventHandler<MultiplierEventArgs> OnWeaponProjectile;
    public EventHandler<AnimationEvent> OnBrainEvent;

    protected Living myLiving;

    private Animator m_myAnimator;
    protected RuntimeAnimatorController myBaseAnimationController;
    private RuntimeAnimatorController m_lastAnimationController;

    private MultiplayerLivingEntity m_myEntity;
    private GameObject m_castEffect;
    private MeleeWeaponTrail m_meleeTrail;
    private MeleeWeaponTrail m_curSkillTrail;
    private GameObject m_visualSlot;

    /// <summary>
    /// Reference tag: an animator layer whose current state carries this tag counts as idle.
    /// </summary>
    private int hashTagNone = Animator.StringToHash("None");

    /// <summary>
    /// Update does nothing until this sets m_myAnimator. UpdateAnims also reads m_myEntity, so the
    /// living must carry a MultiplayerLivingEntity component.
    /// </summary>
    public void Init(Animator anim, Living living) {
        m_myAnimator = anim;
        myBaseAnimationController = anim.runtimeAnimatorController;
        m_lastAnimationController = myBaseAnimationController;
        myLiving = living;
        m_myEntity = myLiving.GetComponent<MultiplayerLivingEntity>();
        foreach (EquipmentMarker marker in myLiving.GetComponentsInChildren<EquipmentMarker>()) {
            // Only the first matching marker is used, because of the break. Its object is also
            // kept as m_visualSlot, the parent for skill trails.
            if (marker.VisualSlot == EEquipmentSlot.MainHand && marker.WeaponType == EWeaponType.Sword) {
                m_visualSlot = marker.gameObject;
                m_meleeTrail = addTrail(marker.gameObject, getEntityTrailPrefab());
                break;
            }
        }
    }

    protected virtual void OnInit() { }

    public void Update() {
        if (m_myAnimator == null) return;

        // Any tag other than "None" marks the layer as active: layer 2 holds attack states and
        // layer 3 holds cast states.
        IsAttacking = m_myAnimator.GetCurrentAnimatorStateInfo(2).tagHash != hashTagNone;
        IsCasting = m_myAnimator.GetCurrentAnimatorStateInfo(3).tagHash != hashTagNone;

        if (m_meleeTrail != null) {
            // The trail stays attached after a weapon change but only emits while attacking with a
            // sword weapon type.
            m_meleeTrail.Emit = IsAttacking && myLiving.WeaponType == EWeaponType.Sword;
        }

        // The skill trail is built from the skill's TrailID on the first casting frame that needs
        // one and is kept emitting after that. When any condition fails, an existing trail object
        // is destroyed.
        if (IsCasting && myLiving.IsUsingSkill && myLiving.CurCastingSkill.HasTrail && m_visualSlot != null) {
            if (m_curSkillTrail == null) {
                m_curSkillTrail = addTrail(m_visualSlot, getSkillTrailPrefab(myLiving.CurCastingSkill.TrailID));
            }
            m_curSkillTrail.Emit = true;
        } else {
            if (m_curSkillTrail != null) {
                Destroy(m_curSkillTrail.gameObject);
            }
        }
    }

    public void UpdateAnims() {
        if (myLiving == null || m_myAnimator == null) return;

        // The faced velocity maps z to forward, y to up and x to sideways. MoveSpeed ignores y: a
        // velocity of (3, 5, 4) gives a MoveSpeed of 5.
        m_myEntity.state.MoveForwards = myLiving.CurFacedVelocity.z;
        m_myEntity.state.MoveUpwards = myLiving.CurFacedVelocity.y;
        m_myEntity.state.MoveSideways = myLiving.CurFacedVelocity.x;
        m_myEntity.state.MoveSpeed = new Vector2(myLiving.CurFacedVelocity.x, myLiving.CurFacedVelocity.z).magnitude;
        m_myEntity.state.IsMoving = myLiving.IsMoving;
        // Jumping and falling are reported only while the living is off the ground.
        m_myEntity.state.IsJumping = myLiving.IsJumping && !myLiving.IsGrounded;
        m_myEntity.state.IsFalling = myLiving.IsFalling && !myLiving.IsGrounded;
        m_myEntity.state.AttackBase = myLiving.IsBaseAttacking;
        m_myEntity.state.SpellAnimID = myLiving.SkillSpellAnimID;
        m_myEntity.state.CastTime = myLiving.SkillCastingTime;
        m_myEntity.state.WeaponType = (int)myLiving.WeaponType;
        m_myEntity.state.IsAttacking = IsAttacking;

        // Only the owner of the networked entity writes AttackSpeed.
        if (m_myEntity.entity.isOwner) {
            m_myEntity.state.AttackSpeed = myLiving.AttackSpeed;
        }
    }

    public void CastAnim() {
        m_myEntity.state.CastAnim();
    }

    public void SkillAnim() {
        m_myEntity.state.SpellAnim();
    }

    public void refreshAnimationController() {
        setAnimationController(getNeededController());
    }

    protected virtual RuntimeAnimatorController getNeededController() {
        return myBaseAnimationController;
    }

    protected void setAnimationController(RuntimeAnimatorController controller) {
        // Leaves the animator untouched when the requested controller is already active.
        if (m_lastAnimationController == controller) return;
        m_lastAnimationController = controller;
        m_myAnimator.runtimeAnimatorController = controller;
    }

    /// <summary>
    /// Unity calls these receivers by method name from animation clip events. This one forwards the
    /// raw event unchanged.
    /// </summary>
    private void BrainEvent(AnimationEvent aevent) {
        if (OnBrainEvent != null) {
            OnBrainEvent(this, aevent);
        }
    }

    private void CloseRangeAttack(AnimationEvent aevent) {
        if (OnCloseRangeAttack != null) {
            // The clip event's floatParameter becomes the multiplier passed to subscribers.
            OnCloseRangeAttack(this, new MultiplierEventArgs(aevent.floatParameter));
        }
    }

    private void WeaponProjectile(AnimationEvent aevent) {
        if (OnWeaponProjectile != null) {
            OnWeaponProjectile(this, new MultiplierEventArgs(aevent.floatParameter));
        }
    }

    private void SpawnEffect(AnimationEvent aevent) {
        // The effect named by stringParameter spawns at the living's position, facing forward,
        // with no parent transform.
        BaseManager<SGEffectManager>.Instance.SpawnEffectAt(aevent.stringParameter, myLiving.Position, Quaternion.LookRotation(myLiving.DirectionForward));
    }

    private void SpawnCastEffect(AnimationEvent aevent) {
        // This call passes the living's transform and its AttackSpeed to the spawn. The result is
        // stored so that an interruption can remove it, and only the latest spawn is tracked.
        m_castEffect = BaseManager<SGEffectManager>.Instance.SpawnEffectAt(aevent.stringParameter, myLiving.Position, myLiving.transform, Quaternion.LookRotation(myLiving.DirectionForward), myLiving.AttackSpeed);
        if (myLiving.CurCastingSkill != null) {
            // Subscribes at most once per skill; a repeated spawn replaces the earlier subscription.
            myLiving.CurCastingSkill.OnInterrupted -= OnSkillInterrupted;
            myLiving.CurCastingSkill.OnInterrupted += OnSkillInterrupted;
        }
    }

    private void OnSkillInterrupted(object sender, EventArgs args) {
        // Effects that have a BaseEffectReseter are handed back to the manager's DestroyMe; any
        // other effect is destroyed outright.
        BaseEffectReseter reset = m_castEffect.GetComponent<BaseEffectReseter>();
        if (reset == null) {
            Destroy(m_castEffect);
        } else {
            BaseManager<SGEffectManager>.Instance.DestroyMe(reset);
        }
    }

    private GameObject getEntityTrailPrefab() {
        if (TrailPrefabs == null) initTrails();
        // Players and NPCs get prefab 0; every other kind of living gets prefab 1.
        return myLiving is Player || myLiving is NPC ? TrailPrefabs[0] : TrailPrefabs[1];
    }

    private GameObject getSkillTrailPrefab(int trailID) {
        if (TrailPrefabs == null) initTrails();
        // Out-of-range IDs fall back to prefab 0. For example, trailID 5 with 3 entries yields
        // index 0.
        if (trailID < 0 || trailID >= TrailPrefabs.Length) return TrailPrefabs[0];

        return TrailPrefabs[trailID];
    }

    private void initTrails() {
        TrailPrefabs = new GameObject[3];
        TrailPrefabs[0] = BaseManager<SGDataManager>.Instance.LoadPrefabEffects("Trails/White");
        TrailPrefabs[1] = BaseManager<SGDataManager>.Instance.LoadPrefabEffects("Trails/Red");
        TrailPrefabs[2] = BaseManager<SGDataManager>.Instance.LoadPrefabEffects("Trails/KnightSkills");
    }

    private MeleeWeaponTrail addTrail(GameObject parent, GameObject prefab) {
        // The prefab must have a MeleeWeaponTrail component and at least one child. The trail root
        // sits 0.05 along the parent's local z, and its first child is placed 0.95 up local y as
        // the blade tip.
        Transform trail = Instantiate(prefab).transform;
        trail.SetParent(parent.transform);
        trail.localPosition = new Vector3(0, 0, 0.05f);
        trail.localRotation = Quaternion.identity;
        Transform tip = trail.GetChild(0);
        tip.localPosition = new Vector3(0, 0.95f, 0);
        tip.localRotation = Quaternion.identity;
        return trail.GetComponent<MeleeWeaponTrail>();
    }
}
