/*
 * Moves a projectile along its forward axis each fixed update and turns its first accepted hit
 * into weapon damage from the owning Living. Init must run first: it stores the owner and
 * multiplier, hooks the owner's destroy event and every child EntityCollision, and registers for
 * updates. Only the first accepted hit counts, and later ones are ignored. The projectile is
 * removed on a hit, after MaxTime of in-game time, after MaxMeters of travel, or when its owner is
 * destroyed; the last three skip the hit effect.
 */
using UnityEngine;

public class BaseProjectile : WorldObject
{
    public float Speed;
    public float MaxMeters = 10.0f;
    public float MaxTime = 10.0f;

    public string HitEffect = string.Empty;

    protected ItemWeapon myWeapon;
    protected Living myLiving;
    protected float myMultiplier;
    protected Rigidbody myRigidbody;

    private float m_curMeters = 0;
    private float m_curTime = 0;
    
    private bool m_showEffect;
    private bool m_dealtDamage;

    #region Public

    public void Init(Living living, float multiplier)
    {
        m_curTime = 0;
        m_showEffect = true;
        myLiving = living;
        myLiving.OnDestroyMe += OnLivingDestroy;
        myMultiplier = multiplier;

        markToReceiveUpdates();

        myRigidbody = GetComponent<Rigidbody>();

        // All child colliders feed the same two handlers, so the single m_dealtDamage flag stops
        // several colliders from each landing a hit.
        EntityCollision[] collisions = GetComponentsInChildren<EntityCollision>();
        foreach (EntityCollision c in collisions)
        {
            c.OnHitEntity += internHitEntity;
            c.OnHitWorld += internHitWorld;
        }

        OnInit();
    }

    #endregion

    #region Private

    private void OnLivingDestroy(object sender, System.EventArgs e)
    {
        forceDestroyMe();
    }

    protected virtual void OnInit() { }

    private void internHitWorld(GameObject obj)
    {
        if (m_dealtDamage)
            return;
        m_dealtDamage = true;
        OnHitWorld(obj);
    }

    private void internHitEntity(WorldEntity we)
    {
        if (!we.CanReceiveDamage)
            return;

        // Same-faction and non-damageable entities are passed through without using up the
        // projectile's one hit.
        Living living = we as Living;
        if (living != null && myLiving.FactionID == living.FactionID)
            return;

        if (m_dealtDamage)
            return;
        m_dealtDamage = true;
        OnHitEntity(we);
    }

    #endregion

    public override void EntityFixedUpdate()
    {
        m_curTime += SGTimeManager.Instance.IngameDeltaTime;
        if (m_curTime > MaxTime)
        {
            forceDestroyMe();
            return;
        }

        if (myRigidbody == null || myTransform == null)
            return;


        myRigidbody.MovePosition(myTransform.position + myTransform.forward * Speed * SGTimeManager.Instance.IngameDeltaTime);
        // Distance is summed from speed times time, not measured; at Speed 5 the default 10 meters
        // is reached after 2 seconds, before the default 10-second MaxTime.
        m_curMeters += Speed * SGTimeManager.Instance.IngameDeltaTime;

        if (m_curMeters > MaxMeters)
            forceDestroyMe();
    }

    protected override void EntityDestroy()
    {
        myLiving.OnDestroyMe -= OnLivingDestroy;

        if (!string.IsNullOrEmpty(HitEffect) && m_showEffect)
            SGEffectManager.Instance.SpawnEffectAt(HitEffect, myTransform.position);

        if (this != null && gameObject != null)
            Destroy(gameObject);
    }

    public virtual void OnHitWorld(GameObject go)
    {
        DestroyMe();
    }

    public virtual void OnHitEntity(WorldEntity we)
    {
        if (myLiving != null && we != null)
            myLiving.addWeaponDamageToEntity(we, myMultiplier);

        DestroyMe();
    }

    private void forceDestroyMe()
    {
        m_dealtDamage = true;
        m_showEffect = false;
        DestroyMe();
    }
}
