/*
 * A networked ground field that, on the server or in single player, periodically applies a skill's
 * field function to the area within m_radius of its position until its duration runs out. Init
 * must follow EntityAwake, because it writes the effect name into the multiplayer entity fetched
 * there, and it also starts updates. InitField separately spawns the visual under EffectParent,
 * and subclasses hook in through OnInit.
 */
using UnityEngine;

public class GroundEffectField : WorldEntity {

  public Transform EffectParent;
  protected Living myLiving;
  protected LivingSkill mySkill;
  protected SpawnGroundFieldFunction myFieldFunction;
  private string m_hitEffect;
  private float m_duration;
  private float m_tickTime;
  private float m_curTime;
  private float m_radius;
  private Transform m_myFieldTransform;
  protected MultiplayerEffectFieldEntity m_myMultiplayerEntity;


  protected override void EntityAwake() {
    base.EntityAwake();
    m_myMultiplayerEntity = GetComponent<MultiplayerEffectFieldEntity>();
  }

  public void Init(Living liv, LivingSkill skill, SpawnGroundFieldFunction fieldFunction, string fieldeffect, float duration,
    float ticktime, float radius) {

    myLiving = liv;
    mySkill = skill;
    myFieldFunction = fieldFunction;
    m_radius = radius;
    m_myMultiplayerEntity.EffectPrefab = fieldeffect;

    m_curTime = 0.0f;
    m_duration = duration;
    m_tickTime = ticktime;
    markToReceiveUpdates();
    OnInit();
  }

  public void InitField(string fieldeffect) {
    GameObject eff = SGDataManager.Instance.LoadPrefabEffects(fieldeffect);
    if (eff == null) {
      Debug.LogError("Tried to place '" + fieldeffect + "' field... no effect was found :(");
      // If the effect cannot be found, the whole field object is removed.
      Destroy(gameObject);
    }
    else {
      m_myFieldTransform = GameObject.Instantiate(eff).transform;
      m_myFieldTransform.SetParent(EffectParent, false);
      m_myFieldTransform.localPosition = Vector3.zero;
    }
  }

  protected virtual void OnInit() {

  }

  public override void EntityUpdate() {
    // Clients never tick or count down; only the server or single player drives the ticks and the
    // lifetime.
    if(GameVars.Session.IsClient) {
      return;
    }

    m_curTime += BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    if (m_curTime >= m_tickTime) {
      // Subtracting keeps the leftover time: with a tick time of 1 and a frame reaching 1.3, 0.3
      // carries over toward the next tick. At most one tick runs per frame.
      m_curTime -= m_tickTime;
      doTick();
    }

    m_duration -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
    if (m_duration <= 0.0f) {
      DestroyMe();
    }
  }

  protected override void EntityDestroy() {
    // The networked object is destroyed only on the server or in single player, and only when a
    // Bolt entity exists.
    if (GameVars.Session.IsServerOrSingleplayer && this != null && gameObject != null && m_myMultiplayerEntity != null && m_myMultiplayerEntity.entity != null) {
      BoltNetwork.Destroy(gameObject);
    }
  }

  private void doTick() {
    myFieldFunction.ApplyNestedFunctionsTo(new TargetingHelper(myLiving, Position,
      Vector3.zero, Vector3.zero,
      0.0f, m_radius, 0.0f,
      0.0f));
  }

  public override void SetBoltScope(BoltConnection bc, bool b) {
    // Scope, idle and freeze changes are skipped while no Bolt entity is attached.
    if (m_myMultiplayerEntity == null || m_myMultiplayerEntity.entity == null || !m_myMultiplayerEntity.entity.isAttached) { return; }
    m_myMultiplayerEntity.entity.SetScope(bc, b);
  }

  public override void SetBoltIdle(BoltConnection bc, bool b) {
    if (m_myMultiplayerEntity == null || m_myMultiplayerEntity.entity == null || !m_myMultiplayerEntity.entity.isAttached) { return; }
    m_myMultiplayerEntity.entity.Idle(bc, b);
  }

  public override void SetBoltFreeze(bool b) {
    if (m_myMultiplayerEntity == null || m_myMultiplayerEntity.entity == null || !m_myMultiplayerEntity.entity.isAttached) { return; }
    m_myMultiplayerEntity.entity.Freeze(b);
  }
}
