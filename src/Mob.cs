/*
 * Turns a living entity into a hostile AI mob that picks targets on its own, tracks aggro from
 * proximity and damage, and drops loot when it dies. Each EntityUpdate runs updateAggro. It scans
 * nearby livings on a timer and feeds a BrainAggro, which then raises OnAggroRaised to put the mob
 * in a fight. Stage and level are kept in the multiplayer component's state. The name display and
 * the stats are rebuilt from that state. The spawner must call the setters (setDBMob,
 * setDifficulty, setAggro, setDropList) before refreshStats or aggro scanning can do anything
 * useful.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Mob : Living, IHasXPReward, IDropDropper
{
	public bool IsHandledByBiome;
	public string UniqueID;
	public int GroupID;

	public EventHandler OnAggro;

	protected ItemDropContainer myDropList;
	protected BaseAIBrain myBrain;
	protected BrainAggro myAggro;

	private float m_aggroDistance;
	private float m_aggroChance;
	private float m_aggroTimer;
	private float m_deaggroTimer;

	/// <summary>
	/// Mobs managed by a biome survive chunk unloads; all others are removed with the chunk.
	/// </summary>
	public override bool DieWhenChunkGetsUnloaded
	{
		get { return !this.IsHandledByBiome; }
	}

	public ItemDropContainer DropList
	{
		get { return this.myDropList; }
	}

	public UInt32 XPAmount { get; private set; }

	/// <summary>
	/// Stored in the multiplayer state rather than a field, so every reader goes through that
	/// state.
	/// </summary>
	public EMobStage MobStage
	{
		get { return (EMobStage)this.myMultiplayerComponent.state.MobStage; }
		private set { this.myMultiplayerComponent.state.MobStage = (Int32)value; }
	}

	public override UInt16 Level
	{
		get { return (UInt16)this.myMultiplayerComponent.state.Level; }
	}

	public override void setLevel(UInt16 level)
	{
		base.setLevel(level);

		this.myMultiplayerComponent.state.Level = (Int32)level;
	}

	protected float Difficulty { get; private set; }

	public void setDifficulty(float difficulty)
	{
		this.Difficulty = difficulty;
	}

	protected DBMob MyDBMob { get; private set; }

	public void setDBMob(DBMob mob)
	{
		this.MyDBMob = mob;
	}

	/// <summary>
	/// Elite and Legendary mobs use half the modifier; every other stage uses 1.
	/// </summary>
	protected override float DamageReductionModifier
	{
		get { return (this.MobStage == EMobStage.Elite || this.MobStage == EMobStage.Legendary) ? 0.5f : 1f; }
	}

	public BrainAggro BrainAggro
	{
		get { return this.myAggro; }
	}

	public Player[] getAllAggroedPlayer()
	{
		return this.myAggro.getPlayerList();
	}

	protected override void EntityAwake()
	{
		base.EntityAwake();

		this.addEntityTag(CGlobals.ENTITYTAG_MOB);

		this.myDropList = new ItemDropContainer();

		// The AI adapter only runs on the server or in singleplayer, so clients never drive mob
		// decisions.
		this.myAdapter.Active = GameVars.Session.IsServerOrSingleplayer;

		this.myAggro = new BrainAggro();
		this.myAggro.OnAggroRaised += this.OnAggroRaised;

		BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged += this.LanguageChanged;
	}

	protected override void EntityStart()
	{
		base.EntityStart();

		// Requires the adapter to be an AIAdapter; the brain is read here because EntityStart runs
		// after EntityAwake created the adapter.
		this.myBrain = ((AIAdapter)this.myAdapter).AIBrain;

		if (this.myAnimController != null && GameVars.Session.IsServerOrSingleplayer)
		{
			this.myAnimController.OnBrainEvent += this.myBrain.OnBrainEvent;
		}
	}

	protected override void EntityDestroy()
	{
		base.EntityDestroy();

		// Unhooks both handlers subscribed in EntityAwake, so the aggro object and the
		// localization manager no longer call into a destroyed mob.
		this.myAggro.OnAggroRaised -= this.OnAggroRaised;

		BaseManager<SGLocalizationManager>.Instance.OnLanguageChanged -= this.LanguageChanged;
	}

	public override void EntityUpdate()
	{
		base.EntityUpdate();

		this.updateAggro();
	}

	public override void Init(BaseStatCollection stats, ItemEquipmentContainer equipment)
	{
		base.Init(stats, equipment);

		this.myAggro.setDmgFactor(this.getHelperAttribute(EHelperAttribute.Damage));
	}

	/// <summary>
	/// Runs three stages in order: it drops a dead target, acquires a new target when there is
	/// none, then decays aggro when out of fight or when the target is too far away.
	/// </summary>
	private void updateAggro()
	{
		if (this.myAggro.Target != null && this.myAggro.Target.IsDead)
		{
			this.myAggro.RemoveAggro(this.myAggro.Target);
		}

		// A chance of 0 disables automatic target acquisition; aggro can then only come from
		// damage.
		if (this.myAggro.Target == null && m_aggroChance > 0f)
		{
			this.m_aggroTimer -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;

			if (m_aggroTimer < 0f)
			{
				m_aggroTimer = CGlobals.AI_AGGRO_TIME;

				List<Living> possibleTargets = BaseManager<EntityManager>.Instance.getAllLivingsInArea(this.Position, m_aggroDistance);

				if (possibleTargets.Count == 0)
				{
					// With nobody in range, the next scan waits twice the normal interval.
					m_aggroTimer *= 2;
				}

				foreach (Living living in possibleTargets)
				{
					// Allies and livings that cannot take damage are never considered.
					if (living.FactionID == this.FactionID || !living.CanReceiveDamage)
					{
						continue;
					}

					float levelDiff = 1f;

					// Only higher-level targets are penalized: the chance shrinks as the level gap
					// nears the span between the target's level and its grey level, and a result
					// of zero or below skips the target.
					if (living.LevelStat.Value > this.LevelStat.Value)
					{
						levelDiff = 1f - (living.LevelStat.Value - LevelStat.Value) / (living.LevelStat.Value - LivingHelper.getGreyMobLevel(living));
					}
					if (levelDiff <= 0f)
					{
						continue;
					}

					if (UnityEngine.Random.value < m_aggroChance * levelDiff)
					{
						Vector3 lookVector = living.Position - this.Position;

						// Check if our view on the target is blocked
						if (Physics.Raycast(this.CenterPosition, lookVector, lookVector.magnitude, (int)LayerHelper.AllWorldColliders))
						{
							continue;
						}

						// Closer targets get more aggro: at half the aggro distance this adds 0.5
						// × (1 − 0.5) = 0.25, and at the edge it adds 0.
						myAggro.RaiseAggro(living, 0.5f * (1f - Vector3.Distance(this.Position, living.Position) / m_aggroDistance));
					}
				}
			}
		}

		if (!IsInFight)
		{
			this.m_deaggroTimer -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;

			if (m_deaggroTimer < 0f)
			{
				m_deaggroTimer = CGlobals.AI_DEAGGRO_TIME;

				this.myAggro.ReduceAllAggroByDistance(this.Position);
			}
		}

		// The target is only dropped for distance once the last fight is older than the minimum
		// follow time.
		if (this.myAggro.Target != null && this.myLastFightAgo > CGlobals.AI_FOLLOW_ATLEAST_TIME)
		{
			float dist = Vector3.Distance(Position, myAggro.Target.Position);

			if (dist > CGlobals.AI_MAX_FOLLOW_DISTANCE)
			{
				this.myAggro.ReduceCurrentTargetByDistance(Position);
			}
		}
	}

	/// <summary>
	/// Mobs that cannot attack ignore raised aggro entirely and neither enter a fight nor fire
	/// OnAggro.
	/// </summary>
	private void OnAggroRaised(Living living)
	{
		if (!CanAttack)
		{
			return;
		}

		if (!IsInFight)
		{
			this.setInFight();
		}

		if (this.OnAggro != null)
		{
			this.OnAggro(this, null);
		}
	}

	public override void OnDmgEvent(DamageEvent de)
	{
		Living living = de.Sender as Living;
		if (living != null)
		{
			// Adds a token amount before the base class handles the event, so the sender is
			// registered even when the damage is not used.
			this.myAggro.RaiseAggro(living, 0.01f);
		}

		base.OnDmgEvent(de);

		if (!de.IsUsed)
		{
			return;
		}

		if (living != null)
		{
			if (!de.IsCancelled)
			{
				// Aggro scales with the share of base health removed: 20 damage against 200 base
				// health adds 5 × 0.1 = 0.5.
				this.myAggro.RaiseAggro(living, 5f * (de.FinalDamage / HealthStat.BaseValue));
			}
			else if (de.CancelReason == BaseEvent.ECancelReason.Damage_Blocked || de.CancelReason == BaseEvent.ECancelReason.Damage_Evaded || de.CancelReason == BaseEvent.ECancelReason.Damage_Parried)
			{
				this.myAggro.RaiseAggro(living, 0.1f);
			}
		}
	}

	protected override void OnDiePreEvent()
	{
		// Only the owning instance generates drops, so loot is not created once per peer.
		if (this.myMultiplayerComponent.entity.isOwner)
		{
			List<Player> players = new List<Player>();
			foreach (Player player in this.getAllAggroedPlayer())
			{
				if (LivingHelper.canGetDrops(player, this))
				{
					players.Add(player);
				}
			}

			// Drops are produced before the base death handling runs.
			BaseManager<DropManager>.Instance.GenerateDropsForPlayer(players.ToArray(), Position, this.RegionID, this.DungeonID, this, myDropList);
		}

		base.OnDiePreEvent();
	}

	protected override void OnDie()
	{
		myAggro.OnDie();

		base.OnDie();
	}

	public override void setName(string name)
	{
		this.myMultiplayerComponent.state.Name = name;

		this.updateName();
	}

	public string getNameID()
	{
		if (IsDead)
		{
			return string.Empty;
		}

		return this.myMultiplayerComponent.state.Name;
	}

	public string getLocalizedName()
	{
		if (IsDead)
		{
			return string.Empty;
		}

		return UIManager.GetLngNPCName(this.myMultiplayerComponent.state.Name);
	}

	public override void updateName()
	{
		if (this == null)
		{
			return;
		}

		string name = UIManager.GetLngNPCName(this.myMultiplayerComponent.state.Name);

		// Veteran maps to sprite 0 and Elite to sprite 1; any other stage returns -1 and leaves
		// the name undecorated.
		int i = getIconForStage();

		if (i >= 0)
		{
			name = "<sprite=" + i + "> " + name + " <sprite=" + i + ">";
		}

		this.myCustomization.SetName(name);
	}

    protected virtual int getIconForStage()
    {
		if (this.MobStage == EMobStage.Veteran)
		{
			return 0;
		}
		if (this.MobStage == EMobStage.Elite)
		{
			return 1;
		}

		return -1;
	}

	private void LanguageChanged(object sender, EventArgs e)
	{
		this.updateName();
	}

	public void setAggro(float distance, float chance)
	{
		m_aggroDistance = distance;
		// The chance is kept between 0 and 1.
		m_aggroChance = Mathf.Clamp01(chance);
	}

	public void setMobStage(EMobStage stage)
	{
		this.MobStage = stage;
	}

	public void updateMobStage()
    {
	}

	public void setXPAmount(UInt32 xp)
	{
		this.XPAmount = xp;
	}

	public void setDropList(ItemDropContainer container)
	{
		this.myDropList = container;
	}

	protected override void updateHealthRegen()
	{
		// Out of fight with no target, regen runs at 4× the regen stat; otherwise it runs at
		// 0.02×. Both are scaled by in-game delta time.
		HealthStat.CurrentValue += myHealthRegStat.Value * ((!IsInFight && myAggro.Target == null) ? 4f : 0.02f) * BaseManager<SGTimeManager>.Instance.IngameDeltaTime;

	}

	/// <summary>
	/// Recomputes the stat collection from the database entry, stage, level and difficulty, then
	/// heals fully. It needs setDBMob to have been called first.
	/// </summary>
	public void refreshStats()
    {
		MobSpawner.updateStatCollection(MyDBMob, myStats as EnemyStatCollection, MobStage, Level, Difficulty);

		healFull();
	}
}
