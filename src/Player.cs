/*
 * Player is the locally or remotely simulated character: a Living entity whose name,
 * customization, gold, XP, level, recipes, skills, action bar and spawn data live in a DBCharacter
 * record, with property setters writing to that record and raising change events. Init(stats,
 * character) must run first: it stores the record, subscribes to its change events and pushes the
 * loaded values into the networked state. Each frame EntityUpdate stores the last grounded outdoor
 * position, runs a timed interaction that tries drop pickup before object interaction, and sets
 * the personal light. Inventory actions share one pattern: raise a Pre InventoryChangedEvent, stop
 * early if a handler used or cancelled it, apply the change, mark it used, raise Post, then notify
 * listeners and replicate it. A client sends the action to the server; when meIsManaging, results
 * go to this player's connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bolt;
using UdpKit;
using UnityEngine;

public class Player : Living, IDropCollector, IInteractWithObjects, ILevelable, IRespawnable
{
    /// <summary>
    /// Optional light whose intensity is set every frame from DayNightCycle; when it is null,
    /// updateLighting does nothing.
    /// </summary>
    public Light PersonalLight;

    /// <summary>
    /// The plain EventHandler events below are raised with null arguments, so listeners must read
    /// the new value back from the player's properties.
    /// </summary>
    public EventHandler OnNameChanged;
    public EventHandler<GoldChangeEventArgs> OnGoldChanged;
    public EventHandler OnRaceChange, OnGenderChange;
    public EventHandler OnClassChanged, OnSkilltreeChanged;
    public EventHandler<XPChangeEventArgs> OnXPChanged;
    public EventHandler OnPlayerDie, OnPlayerRespawn;
    public EventHandler OnLoadingModeChanged;
    public EventHandler<ItemChangedEventArgs> OnItemChanged;
    public EventHandler OnInteractionTargetChanged;
    public EventHandler OnActionBarChanged;
    public EventHandler<RecipeLearnedEventArgs> OnRecipeLearned;
    public EventHandler OnRecipesChanged;

    /// <summary>
    /// Record behind most player values; it stays null until Init(stats, character) or
    /// DeserializeCharacter sets it, and most members read it without a null check.
    /// </summary>
    protected DBCharacter myCharacter;

    public EventHandler OnBackpackContainerChanged;
    private ItemBackpackContainer m_myBackpack;
    public EventHandler OnUpgradeContainerChanged;
    private ItemUpgradeContainer m_myUpgradeContainer;

    /// <summary>
    /// Drops currently in reach, kept without duplicates by registerWorldDrop and emptied by
    /// collection or by a drop's OnDestroyMe.
    /// </summary>
    protected List<WorldDrop> myWorldDropList;
    /// <summary>
    /// Entities offered for interaction; an entry leaves the list when the entity raises
    /// OnInteractionStopped or is unregistered directly.
    /// </summary>
    protected List<WorldEntity> myInteractionObjectList;

    /// <summary>
    /// Filled in EntityAwake with the two player-only boni; Init initializes each one and applies
    /// its modifier group to the stats.
    /// </summary>
    protected List<IPlayerBoni> myBonis;

    protected List<BaseQuest> myQuestList;

    /// <summary>
    /// Seconds left in the current interaction attempt; above zero means IsInteracting. Interact
    /// sets it, updateInteraction counts it down and zeroes it on success.
    /// </summary>
    private float m_interactionTimer;
    protected MultiplayerPlayerEntity myMultiplayerPlayerComponent;

    private MultiplayerPlayerChunkLoader m_myChunkLoader;

    public PlayerCustomization PlayerCustomization;

    /// <summary>
    /// Crafting table types found near m_lastPositionForCraftingTableCheck; isCloseToCraftingTable
    /// rebuilds the list only after the position changes.
    /// </summary>
    private List<ECraftingTable> m_foundCraftingTable;
    private Vector3 m_lastPositionForCraftingTableCheck;

    /// <summary>
    /// Re-entrancy flag for the myXPAmount setter, so only the outermost assignment raises
    /// OnLevelChanged and runs OnLevelUp.
    /// </summary>
    private bool m_levelUpBlock;

    /// <summary>
    /// Starts true, so a new player is frozen, cannot attack and takes no damage until
    /// setLoadingMode(false) is called.
    /// </summary>
    private bool m_loadingMode = true;

    private bool m_tutorialMode;

    /// <summary>
    /// Players are kept alive when the chunk they stand in is unloaded.
    /// </summary>
    public override bool DieWhenChunkGetsUnloaded
    {
        get { return false; }
    }

    /// <summary>
    /// Writes the whole character record into the stream.
    /// </summary>
    public void SerializeCharacter(MemoryStream ms)
    {
        this.myCharacter.Serialize(ms);
    }

    /// <summary>
    /// Replaces the record by reading it from the stream; no change events are raised here.
    /// </summary>
    public void DeserializeCharacter(MemoryStream ms)
    {
        this.myCharacter = new DBCharacter(ms);
    }

    public string PlayerName
    {
        get { return this.myCharacter.Customization.Name; }
        set
        {
            this.myCharacter.Customization.Name = value;
            if (this.OnNameChanged != null)
                this.OnNameChanged(this, null);
        }
    }

    /// <summary>
    /// Only OnGoldChangeEvent writes gold, so every change passes through the event system and is
    /// replicated there.
    /// </summary>
    public uint Gold
    {
        get { return this.myCharacter.Values.Gold; }
        private set { this.myCharacter.Values.Gold = value; }
    }

    public EPlayerSpecies Race
    {
        get { return this.myCharacter.Customization.MySpecies; }
        set
        {
            this.myCharacter.Customization.MySpecies = value;
            if (this.OnRaceChange != null)
                this.OnRaceChange(this, null);
        }
    }

    public ESpeciesGender Gender
    {
        get { return this.myCharacter.Customization.MyGender; }
        set
        {
            this.myCharacter.Customization.MyGender = value;
            if (this.OnGenderChange != null)
                this.OnGenderChange(this, null);
        }
    }

    public EPlayerClass PlayerClass
    {
        get { return this.myCharacter.Customization.MyClass; }
        set
        {
            this.myCharacter.Customization.MyClass = value;
            if (this.OnClassChanged != null)
                this.OnClassChanged(this, null);
        }
    }

    public ESkilltree Skilltree
    {
        get { return this.myCharacter.Customization.MySkilltree; }
        set
        {
            this.myCharacter.Customization.MySkilltree = value;
            if (this.OnSkilltreeChanged != null)
                this.OnSkilltreeChanged(this, null);
        }
    }

    public RecipeCollection RecipeCollection
    {
        get { return this.myCharacter.Values.RecipeCollection; }
    }

    public TeleporterRegistry TeleporterCollection
    {
        get { return this.myCharacter.Values.TeleporterCollection; }
    }

    public override bool hasMana
    {
        // Which resources exist depends on the class and skilltree pair, so changing either one
        // can change these three answers.
        get { return ClassHelper.hasMana(this.PlayerClass, this.Skilltree); }
    }

    public override bool hasAdrenaline
    {
        get { return ClassHelper.hasAdrenaline(this.PlayerClass, this.Skilltree); }
    }

    public override bool hasFocus
    {
        get { return ClassHelper.hasFocus(this.PlayerClass, this.Skilltree); }
    }

    public ItemBackpackContainer Backpack
    {
        get { return this.m_myBackpack; }
        protected set
        {
            this.m_myBackpack = value;
            if (this.OnBackpackContainerChanged != null)
                this.OnBackpackContainerChanged(this, null);
        }
    }

    /// <summary>
    /// Goes through the Backpack setter so OnBackpackContainerChanged fires.
    /// </summary>
    public void changeBackpack(ItemBackpackContainer container)
    {
        this.Backpack = container;
    }

    public ItemUpgradeContainer UpgradeContainer
    {
        get { return this.m_myUpgradeContainer; }
        protected set
        {
            this.m_myUpgradeContainer = value;
            if (this.OnUpgradeContainerChanged != null)
                this.OnUpgradeContainerChanged(this, null);
        }
    }

    public void changeUpgradeContainer(ItemUpgradeContainer container)
    {
        this.UpgradeContainer = container;
    }

    /// <summary>
    /// Adds the upgrade locally and, when this peer manages the player, sends only the upgrade ID
    /// to the player's connection. UpgradeContainer has to be set already, which Init does.
    /// </summary>
    public void addUpgrade(ItemUpgrade upgrade)
    {
        this.UpgradeContainer.addUpgrade(upgrade);
        if (meIsManaging)
        {
            var ev = EventUpgradeAdd.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.UpgradeID = upgrade.ID;
            ev.Send();
        }
    }

    public Vector3 SpawnPosition
    {
        get { return this.myCharacter.SpawnPosition; }
    }

    public float SpawnDirection
    {
        get { return this.myCharacter.SpawnDirection; }
    }

    protected override float DamageIncreaseModifier
    {
        get { return ClassHelper.getDamageIncreaseModifier(this.Skilltree); }
    }

    protected override float DamageReductionModifier
    {
        get { return ClassHelper.getDamageReductionModifier(this.Skilltree); }
    }

    protected override float DurabilityChanceModifier
    {
        get { return ClassHelper.getDurabilityChanceModifier(this.PlayerClass, this.Skilltree); }
    }

    public override float MyNameDistance
    {
        get { return EntityManager.Instance.getNameRange(this); }
    }

    protected override bool hasComplexGroundCheck
    {
        get { return true; }
    }

    /// <summary>
    /// True while an interaction attempt started by Interact is still running.
    /// </summary>
    public bool IsInteracting
    {
        get { return this.m_interactionTimer > 0; }
    }

    public Vector3 AimPoint
    {
        // Reads through the multiplayer component, which is only cast and assigned in Init.
        get { return this.myMultiplayerPlayerComponent.AimPoint; }
        set { this.myMultiplayerPlayerComponent.AimPoint = value; }
    }

    /// <summary>
    /// The order matters: the record is stored before the base-chain Init, because the override
    /// below destroys the object when myCharacter is null. After the containers are set, both
    /// change handlers are called once by hand so level, skills, recipes, quests and customization
    /// match the loaded record. Finally the vital values are pushed and the player is fully healed.
    /// </summary>
    public void Init(BaseStatCollection stats, DBCharacter character)
    {
        this.myCharacter = character;
        this.Init(stats, this.myCharacter.Equipment);
        this.setName(this.PlayerName);
        // Stays null if the multiplayer component is not a MultiplayerPlayerEntity, which would
        // break AimPoint.
        this.myMultiplayerPlayerComponent = myMultiplayerComponent as MultiplayerPlayerEntity;
        this.myCharacter.OnValuesChanged += OnDBValuesChanged;
        this.myCharacter.OnCustomizationChanged += OnDBCustomizationChanged;
        this.changeBackpack(this.myCharacter.Backpack);
        this.changeUpgradeContainer(this.myCharacter.UpgradeContainer);

        // Called directly with null arguments, so the record's current state reaches the networked
        // state and all listeners right away.
        OnDBValuesChanged(myCharacter, null);
        OnDBCustomizationChanged(myCharacter, null);

        this.updateVitalValues();
        this.healFull();
    }

    /// <summary>
    /// Copies maximum and current values of health, stamina, adrenaline, focus and mana into the
    /// replicated state, so other peers see the same bars.
    /// </summary>
    private void updateVitalValues()
    {
        myMultiplayerComponent.state.MaxHealth = this.HealthStat.Value;
        myMultiplayerComponent.state.Health = this.HealthStat.CurrentValue;

        myMultiplayerComponent.state.MaxStamina = this.StaminaStat.Value;
        myMultiplayerComponent.state.Stamina = this.StaminaStat.CurrentValue;

        myMultiplayerComponent.state.MaxAdrenaline = this.AdrenalineStat.Value;
        myMultiplayerComponent.state.Adrenaline = this.AdrenalineStat.CurrentValue;

        myMultiplayerComponent.state.MaxFocus = this.FocusStat.Value;
        myMultiplayerComponent.state.Focus = this.FocusStat.CurrentValue;

        myMultiplayerComponent.state.MaxMana = this.ManaStat.Value;
        myMultiplayerComponent.state.Mana = this.ManaStat.CurrentValue;
    }

    /// <summary>
    /// Runs whenever anything in the customization changes. It copies the whole customization into
    /// the replicated state and raises all five customization events, whichever field actually
    /// changed.
    /// </summary>
    private void OnDBCustomizationChanged(object sender, EventArgs e)
    {
        myMultiplayerComponent.state.Customization = this.myCharacter.Customization;
        if (this.OnNameChanged != null)
            this.OnNameChanged(this, null);
        if (this.OnGenderChange != null)
            this.OnGenderChange(this, null);
        if (this.OnRaceChange != null)
            this.OnRaceChange(this, null);
        if (this.OnClassChanged != null)
            this.OnClassChanged(this, null);
        if (this.OnSkilltreeChanged != null)
            this.OnSkilltreeChanged(this, null);
    }

    /// <summary>
    /// Rebuilds everything that depends on the record's values. The level is clamped and written
    /// back, the skill set is replaced by the record's skills, and gold, XP and level events are
    /// raised with empty payloads (null cause, zero amount, zero level difference) to mean refresh,
    /// not an actual change. Then recipes for the current level are granted and quests are reloaded
    /// from the record.
    /// </summary>
    private void OnDBValuesChanged(object sender, EventArgs e)
    {
        this.setLevel(this.myCharacter.Values.Level);
        // Clearing first keeps skills from an earlier record from surviving the reload.
        this.removeAllSkills(false);
        this.myCharacter.Values.loadSkillsIntoPlayer(this);
        if (this.OnGoldChanged != null)
            this.OnGoldChanged(this, new GoldChangeEventArgs(null));
        if (this.OnXPChanged != null)
            this.OnXPChanged(this, new XPChangeEventArgs(0, null));
        if (this.OnLevelChanged != null)
            this.OnLevelChanged(this, new LevelChangeEventArgs(0));
        if (this.OnActionBarChanged != null)
            this.OnActionBarChanged(this, null);
        this.tryToLearnNewRecipes();
        if (this.OnRecipesChanged != null)
            this.OnRecipesChanged(this, null);
        QuestManager.Instance.reloadQuests(this.myCharacter);
    }

    /// <summary>
    /// The entry point the base class uses; on a player it only works after the record is set,
    /// which Init(stats, character) ensures.
    /// </summary>
    public override void Init(BaseStatCollection stats, ItemEquipmentContainer equipment)
    {
        base.Init(stats, equipment);
        // Every player gets faction 1.
        this.FactionID = 1;

        if (this.myCharacter == null)
        {
            Debug.LogError("Init(BaseStatCollection) should not be used on a player object. Use Init(BaseStatCollection, Character) instead!");
            Destroy(this.gameObject);
            return;
        }

        // Each bonus is initialized with this player and its stats, then its modifier group is
        // applied to myStats.
        foreach (IPlayerBoni b in myBonis)
        {
            b.InitBoni(this, stats);
            b.getModifierGroup().ApplyModifier(this.myStats);
        }
    }

    /// <summary>
    /// Runs before Init, so the lists and boni created here already exist when Init and the
    /// register methods use them.
    /// </summary>
    protected override void EntityAwake()
    {
        // Set default values for player
        base.EntityAwake();
        this.addEntityTag(CGlobals.ENTITYTAG_PLAYER);
        this.m_myChunkLoader = this.GetComponent<MultiplayerPlayerChunkLoader>();

        myWorldDropList = new List<WorldDrop>();
        myInteractionObjectList = new List<WorldEntity>();
        myBonis = new List<IPlayerBoni>();
        myQuestList = new List<BaseQuest>();

        // Player-only boni
        myBonis.Add(new LevelUpBoni());
        myBonis.Add(new ClassLevelBoni());

        // Paired with the removal in EntityDestroy.
        this.OnAreaChanged += this.AreaChanged;
    }

    protected override void EntityDestroy()
    {
        base.EntityDestroy();
        if (this.myCharacter != null)
        {
            // Unsubscribed here because the record can outlive this component.
            this.myCharacter.OnValuesChanged -= OnDBValuesChanged;
            this.myCharacter.OnCustomizationChanged -= OnDBCustomizationChanged;
        }

        this.OnAreaChanged -= this.AreaChanged;
    }

    public override void EntityUpdate()
    {
        base.EntityUpdate();

        // Save last position when walking on the ground
        if (myCharacter != null && !this.IsInterior && !this.IsDead && this.Position != myCharacter.LastPosition && this.IsGrounded)
        {
            myCharacter.LastPosition = this.Position;
            myCharacter.LastDirection = this.Rotation.eulerAngles.y;
        }

        // Open skill tree
        if (Input.GetKeyDown(KeyCode.F1) && this.OnSkillListChanged != null)
            this.OnSkillListChanged(this, null);

		// Interaction timing runs every frame, regardless of the F1 check above.
		this.updateInteraction();
        this.updateLighting();
    }

    private void updateLighting()
    {
        if (this.PersonalLight == null || DayNightCycle.Instance == null)
            return;

        this.PersonalLight.intensity = DayNightCycle.Instance.GetPersonalLightValue();
    }

    /// <summary>
    /// Input and chunk loading are switched together, so a player without control also stops
    /// loading chunks around itself.
    /// </summary>
    public void SetControl(bool b)
    {
        this.myAdapter.Active = b;
        this.m_myChunkLoader.IsActive = b;
    }

    /// <summary>
    /// If the customization component is not a PlayerCustomization, PlayerCustomization becomes
    /// null and nothing is initialized; updateDeadState reads that field.
    /// </summary>
    public void SetCustomization(CharacterCustomizationToken customization)
    {
        this.PlayerCustomization = this.myCustomization as PlayerCustomization;
        if (this.PlayerCustomization != null)
            this.PlayerCustomization.initCustomization(customization);
    }

    protected override Vector3 calcProjectileDirection(Vector3 projStart)
    {
        // Because the Character Rotation on the client is not synced, we are using the aimpoint to determine the direction
        return this.AimPoint - projStart;
    }

    #region Handle Equipments
    public EEquipmentClass EquipmentClass
    {
        // Allowed equipment depends on the class and skilltree pair, like the two checks below.
        get { return ClassHelper.getEquipmentClass(this.PlayerClass, this.Skilltree); }
    }

    public bool CanEquipWeapon(EWeaponType type)
    {
        return ClassHelper.canEquipWeapon(type, this.PlayerClass, this.Skilltree);
    }

    public bool CanEquipOffhand(EOffhandType type)
    {
        return ClassHelper.canEquipOffhand(type, this.PlayerClass, this.Skilltree);
    }
    #endregion

    #region Recipes
    /// <summary>
    /// Only the server or singleplayer grants recipes. A recipe qualifies when it needs no
    /// teaching, its level is at most the player's level and it is not yet known. For example, at
    /// level 5 a level-5 recipe is added now and a level-6 one waits for the next level-up, when
    /// OnLevelUp calls this again. Each recipe is learned silently, and OnRecipesChanged fires once
    /// at the end, only if anything was added.
    /// </summary>
    public void tryToLearnNewRecipes()
    {
		if (GameVars.Session.IsClient)
			return;

        bool changed = false;
        RecipeCollection rc = this.myCharacter.Values.RecipeCollection;
        IEnumerable<BaseRecipe> rl = RecipeDatabase.Instance.AllRecipes.Where(
            delegate (BaseRecipe rec)
            {
                return !rec.NeedToLearn && rec.Level <= this.Level && !rc.Contains(rec);
            }
        );
        foreach (BaseRecipe newrec in rl)
        {
            // With |=, one successful learn keeps changed true for the rest of the loop.
            changed |= this.internLearnRecipe(newrec, true);
        }
        if (changed && this.OnRecipesChanged != null)
            this.OnRecipesChanged(this, null);
    }

    /// <summary>
    /// The non-silent path: OnRecipesChanged fires after this one recipe if it was new.
    /// </summary>
    public void learnRecipe(BaseRecipe br)
    {
        this.internLearnRecipe(br, false);
    }

    /// <summary>
    /// Returns false for null or already known recipes and true after adding. The managing peer
    /// sends the recipe ID to the owning connection, but not for the local player, whose record is
    /// already updated. OnRecipeLearned always fires for a new recipe; silent only suppresses
    /// OnRecipesChanged.
    /// </summary>
    protected bool internLearnRecipe(BaseRecipe br, bool silent)
    {
        if (br == null) return false;
        RecipeCollection rc = this.myCharacter.Values.RecipeCollection;
        if (rc.Contains(br)) return false;

        rc.Add(br);
        if (meIsManaging && EntityManager.getCurrentPlayer() != this)
        {
            var ev = EventRecipeLearned.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.RecipeID = br.ID;
            ev.Send();
        }

        if (this.OnRecipeLearned != null)
            this.OnRecipeLearned(this, new RecipeLearnedEventArgs(br));

        if (!silent && this.OnRecipesChanged != null)
            this.OnRecipesChanged(this, null);

        return true;
    }
    #endregion

    #region Hotkeys
    public void registerHotkeyEvent(InputAdapter.Hotkey2Event h2e)
    {
        // Hotkeys exist only when the adapter is an InputAdapter; other adapters ignore both
        // calls.
        InputAdapter ia = this.myAdapter as InputAdapter;
        if (ia == null) return;
        ia.registerHotkey(h2e);
    }

    public void unregisterHotkeyEvent(InputAdapter.Hotkey2Event h2e)
    {
        InputAdapter ia = this.myAdapter as InputAdapter;
        if (ia == null) return;
        ia.unregisterHotkey(h2e);
    }
    #endregion

    #region Interaction methods
    public Vector3 getGroundTarget()
    {
        return this.AimPoint;
    }

    public void InputInteract()
    {
        // Does not start the timer itself; it only calls DoInteract on the multiplayer component.
        myMultiplayerComponent.DoInteract();
    }

    /// <summary>
    /// A running attempt is not extended by further calls, and nothing starts while the player is
    /// loading.
    /// </summary>
    public void Interact()
    {
        if (this.m_interactionTimer <= 0 && !this.IsLoading)
            this.m_interactionTimer = CGlobals.TIME_INTERACTION_DURATION;
    }

    /// <summary>
    /// Each frame of a running attempt first lowers the timer by the in-game delta, then tries
    /// drops and, only if no drop succeeded, objects. Success zeroes the timer. Otherwise the
    /// attempt repeats every frame until the timer reaches zero, and the last try happens in the
    /// frame that drops it to zero or below.
    /// </summary>
    private void updateInteraction()
    {
        if (this.m_interactionTimer <= 0 || this.IsLoading)
            return;
        this.m_interactionTimer -= SGTimeManager.Instance.IngameDeltaTime;
        // try every part here
        bool search = false;
        search = this.interactWithWorldDrops(); // Try to pickup item drops
        if (!search)
            search = this.interactWithObjects(); // Try to interact with objects
        if (search)
            this.m_interactionTimer = 0.0f;
    }

    public bool canInteractWithWorldDrop
    {
        get { return myWorldDropList.Count > 0; }
    }

    public bool canInteractWithObjects
    {
        get { return myInteractionObjectList.Count > 0; }
    }

    /// <summary>
    /// A peer without control does not collect here: the owner asks DropManager whether a drop is
    /// in reach for this player's connection and position and reports that as success. The
    /// controlling peer collects every registered drop and returns true if at least one was
    /// collected.
    /// </summary>
    private bool interactWithWorldDrops()
    {
        if (!meIsControlling)
        {
            if (this.BoltEntity.isOwner)
                return DropManager.Instance.hasDropInReach(GameVars.Session.getConnectionFromPlayer(this), this.Position);
            else
                return false;
        }
        bool changed = false;
        if (myWorldDropList.Count > 0)
        {
            // The copy is needed because unregisterWorldDrop removes entries from the list during
            // the loop.
            WorldDrop[] drops = myWorldDropList.ToArray();
            foreach (WorldDrop drop in drops)
            {
                bool collected = drop.Collect();
                changed |= collected;

                if (collected)
                    this.unregisterWorldDrop(drop);
            }
        }
        return changed;
    }

    /// <summary>
    /// Only the owner interacts. Every registered entity gets Interact, from a copy, because an
    /// entity can unregister itself through OnInteractionStopped during the call. The result is
    /// whether any entity is still registered afterwards, so if all of them drop out, the timer
    /// keeps running.
    /// </summary>
    private bool interactWithObjects()
    {
        if (!this.BoltEntity.isOwner)
            return false;
        if (myInteractionObjectList.Count > 0)
        {
            WorldEntity[] entities = myInteractionObjectList.ToArray();
            foreach (WorldEntity entity in entities)
            {
                entity.Interact(this);
            }
        }
        return myInteractionObjectList.Count > 0;
    }

    public void collectWorldDrop(WorldDrop drop)
    {
        // Collects the given drop directly, whether or not it is in the reach list.
        drop.ForceCollect();
    }

    /// <summary>
    /// Null is ignored, and a duplicate is neither added nor subscribed twice.
    /// OnInteractionTargetChanged still fires in every non-null case, duplicates included.
    /// </summary>
    public void registerWorldDrop(WorldDrop drop)
    {
        if (drop == null)
            return;
        if (!myWorldDropList.Contains(drop))
        {
            this.myWorldDropList.Add(drop);
            drop.OnDestroyMe += this.OnDestroyWorldDrop;
        }
        if (this.OnInteractionTargetChanged != null)
            this.OnInteractionTargetChanged(this, null);
    }

    /// <summary>
    /// Mirrors registerWorldDrop: the entry and its OnDestroyMe subscription are removed together,
    /// and the change event fires even if the drop was not listed.
    /// </summary>
    public void unregisterWorldDrop(WorldDrop drop)
    {
        if (drop == null)
            return;
        if (myWorldDropList.Contains(drop))
        {
            this.myWorldDropList.Remove(drop);
            drop.OnDestroyMe -= this.OnDestroyWorldDrop;
        }
        if (this.OnInteractionTargetChanged != null)
            this.OnInteractionTargetChanged(this, null);
    }

    /// <summary>
    /// Unlike registerWorldDrop, a duplicate returns before raising OnInteractionTargetChanged.
    /// </summary>
    public void registerInteractionObject(WorldEntity obj)
    {
        if (myInteractionObjectList.Contains(obj))
            return;
        myInteractionObjectList.Add(obj);
        obj.OnInteractionStopped += this.OnNoInteraction;
        if (this.OnInteractionTargetChanged != null)
            this.OnInteractionTargetChanged(this, null);
    }

    public void unregisterInteractionObject(WorldEntity obj)
    {
        if (!myInteractionObjectList.Contains(obj))
            return;
        myInteractionObjectList.Remove(obj);
        obj.OnInteractionStopped -= this.OnNoInteraction;
        if (this.OnInteractionTargetChanged != null)
            this.OnInteractionTargetChanged(this, null);
    }

    private void OnDestroyWorldDrop(object sender, EventArgs e)
    {
        // Senders that are not WorldDrops are ignored.
        WorldDrop drop = sender as WorldDrop;
        if (drop == null)
            return;
        this.unregisterWorldDrop(drop);
    }

    private void OnNoInteraction(object sender, EventArgs e)
    {
        // A sender that is not a WorldObject is ignored; otherwise the object leaves the
        // interaction list and its subscription is removed.
        WorldObject obj = sender as WorldObject;
        if (obj == null)
            return;
        this.unregisterInteractionObject(obj);
    }

    public bool canCollectDrops()
    {
        // Matches interactWithWorldDrops, where only the controlling peer collects drops itself.
        return this.meIsControlling;
    }

    public bool canInteract()
    {
        return this.BoltEntity.isOwner || this.BoltEntity.hasControl;
    }

    /// <summary>
    /// The physics query runs on the first call and after any position change; calls from the same
    /// position reuse the cached list, even if a table was placed or removed since. Tables are
    /// searched within 1 unit on the crafting-table layer, and each type other than None is stored
    /// once.
    /// </summary>
    public bool isCloseToCraftingTable(ECraftingTable table)
    {
        if (this.m_foundCraftingTable == null || this.m_lastPositionForCraftingTableCheck != this.Position)
        {
            this.m_lastPositionForCraftingTableCheck = this.Position;
            if (m_foundCraftingTable == null)
                m_foundCraftingTable = new List<ECraftingTable>();
            else
                m_foundCraftingTable.Clear();

            Collider[] cols = Physics.OverlapSphere(this.Position, 1.0f, LayerHelper.CraftingTable);
            foreach (Collider c in cols)
            {
                // Expects each crafting-table collider to sit on a child whose parent carries the
                // WorldEntity.
                WorldEntity we = c.transform.parent.GetComponent<WorldEntity>();
                if (we == null)
                    continue;

                ICraftingTable ict = we as ICraftingTable;
                if (ict != null && ict.meIsCraftingTable != ECraftingTable.None && !m_foundCraftingTable.Contains(ict.meIsCraftingTable))
                    this.m_foundCraftingTable.Add(ict.meIsCraftingTable);
            }
        }

        return this.m_foundCraftingTable.Contains(table);
    }
    #endregion

    #region Level Methods
    /// <summary>
    /// The base handler runs first, and an event already used or cancelled adds nothing. The amount
    /// is scaled by the EXPBonus stat and truncated by the int cast: 200 XP at a bonus of 1.5 adds
    /// 300. Listeners get the scaled amount, and the event is marked used before it is replicated.
    /// </summary>
    public override void OnXPReceivedEvent(ReceiveXPEvent rxpe)
    {
        base.OnXPReceivedEvent(rxpe);
        if (rxpe.IsUsed || rxpe.IsCancelled)
            return;

        int amount = (int)(rxpe.XPAmount * this.myStats.getStat<FormulaStat>(EStatType.EXPBonus).Value);
        this.myXPAmount += (uint)amount;
        if (this.OnXPChanged != null)
            this.OnXPChanged(this, new XPChangeEventArgs(amount, rxpe));
        rxpe.setUsed();

        if (meIsManaging)
        {
            var ev = EventPlayerXPReceived.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            // The network event carries the unscaled amount and the reason, not the value that was
            // added.
            ev.Amount = (int)rxpe.XPAmount;
            ev.Reason = (int)rxpe.Reason;
            ev.Send();
        }
    }

    //*** Player Level ***//

    public override void setLevel(ushort level)
    {
        // Clamps to 1 through MaxLevel, so 0 becomes 1, then updates both the entity and the
        // record.
        if (level < 1)
            level = 1;
        if (level > this.MaxLevel)
            level = this.MaxLevel;
        base.setLevel(level);
        this.myCharacter.Values.Level = level;
    }

    public ushort MaxLevel
    {
        get { return CGlobals.PLAYER_MAX_LEVEL; }
    }

    /// <summary>
    /// Stores XP in the record, which counts only progress within the current level. At max level
    /// the stored value is forced to 0. Reaching XPForLevelUp raises the level by one and subtracts
    /// the threshold through this setter again, which can chain further level-ups.
    /// </summary>
    private uint myXPAmount
    {
        get { return this.myCharacter.Values.XP; }
        set
        {
            if (this.Level >= this.MaxLevel)
            {
                this.myCharacter.Values.XP = 0;
                return;
            }
            this.myCharacter.Values.XP = value;
            uint levelup = this.XPForLevelUp;

            // Level 1, setXP(700): 700 is at least 100, so the level becomes 2 and 600 is
            // assigned. 600 is at least 500, so the level becomes 3 and, blocked, 100 is assigned.
            // 100 is below 1100, so the player ends at level 3 with 100 XP, and one OnLevelChanged
            // reports a difference of 2.
            if (this.myCharacter.Values.XP >= levelup)
            {
                // Level Up!
                ushort prevLevel = this.Level;
                this.setLevel((ushort)(this.Level + 1));

                // Make sure we are not in OnLevelUp
                if (!this.m_levelUpBlock)
                {
                    this.m_levelUpBlock = true;
                    // Uses the threshold captured before setLevel; the nested assignment sees the
                    // new level and its larger threshold.
                    this.myXPAmount -= levelup;
                    // Writes back the value the nested assignments left in the record.
                    this.myCharacter.Values.XP = this.myXPAmount;
                    this.m_levelUpBlock = false;

                    if (this.OnLevelChanged != null)
                        this.OnLevelChanged(this, new LevelChangeEventArgs(this.Level - prevLevel));

                    // Level Up stuff
                    OnLevelUp();
                }
                else
                {
                    this.myXPAmount -= levelup;
                }
            }
        }
    }

    /// <summary>
    /// Recipes are tried on every peer, though tryToLearnNewRecipes itself returns on clients. Only
    /// the owner spawns the level-up effect for all peers, heals fully and grants the skills for
    /// the new level.
    /// </summary>
    private void OnLevelUp()
    {
        this.tryToLearnNewRecipes();
        if (this.BoltEntity.isOwner)
        {
            SGEffectManager.Instance.SendEffectCreationToAll("LevelUp", this.Position, Vector3.forward, this.BoltEntity, true);
            this.healFull();
            this.tryToLearnNewSkills();
        }
    }

    public uint CurrentXP
    {
        get { return myXPAmount; }
    }

    public uint RemainingXP
    {
        // Unsigned subtraction; the setter keeps XP below the threshold, and at max level XP is 0,
        // so the full threshold is returned.
        get { return this.XPForLevelUp - myXPAmount; }
    }

    public uint XPForLevelUp
    {
        // Threshold within the current level: 100·L·(L+1) − 100, which gives 100 at level 1, 500
        // at level 2 and 1100 at level 3.
        get { return 100u * this.Level * (this.Level + 1u) - 100u; }
    }

    public float XPProgress
    {
        // Fraction of the current level, for example 250 XP at level 2 gives 250 / 500 = 0.5.
        get { return myXPAmount / (float)this.XPForLevelUp; }
    }

    public void setXP(uint xp)
    {
        // Bypasses the bonus and OnXPChanged, but can still level up through the setter.
        this.myXPAmount = xp;
    }

    public void receiveXP(uint xp)
    {
        // Routes the amount through ReceiveEvent as a ReceiveXPEvent with reason Bonus instead of
        // changing XP directly.
        this.ReceiveEvent(new ReceiveXPEvent(xp, ECauseReason.Bonus));
    }

    /// <summary>
    /// Empty IDs and known skills are ignored, and unknown IDs only log a warning. The skill is
    /// added and saved into the record. On the local player it goes into the first free action bar
    /// slot as 's' plus the ID; when the bar is full, the method returns before OnSkillListChanged.
    /// On the server, a remote player's connection is told the skill ID.
    /// </summary>
    public void learnSkill(string skillID)
    {
        if (string.IsNullOrEmpty(skillID) || this.getSkill(skillID) != null)
            return;
        LivingSkill skill = SkillDatabase.Instance.CreateSkill(skillID);
        if (skill == null)
        {
            Debug.LogWarning("Tried to add unknown skill '" + skillID + "' to player.");
            return;
        }
        this.addSkill(skill, false);
        this.saveSkills();

        if (EntityManager.getCurrentPlayer() == this)
        {
            int index = this.getEmptyActionBarSlot();
            if (index < 0)
                return;
            this.setActionBarData(index, 's' + skillID);

            if (this.OnSkillListChanged != null)
                this.OnSkillListChanged(this, new SkillChangedEventArgs(true, skill.ID));
        }
        else if (GameVars.Session.IsServer && EntityManager.getCurrentPlayer() != this)
        {
            var ev = EventNewSkillLearned.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.SkillID = skillID;
            ev.Send();
        }
    }

    public void initSkills()
    {
        // Reloads the record's skills, then adds any granted by the current level and skilltree.
        this.removeAllSkills(false);
        this.myCharacter.Values.loadSkillsIntoPlayer(this);
        this.tryToLearnNewSkills();
    }

    /// <summary>
    /// Server or singleplayer only; learnSkill skips skills that are already known, so repeated
    /// calls add nothing new.
    /// </summary>
    private void tryToLearnNewSkills()
    {
        if (GameVars.Session.IsClient)
            return;
        string[] skills = ClassHelper.getSkillList(this.Level, this.Skilltree);
        foreach (string sid in skills)
        {
            this.learnSkill(sid);
        }
    }

    public void saveSkills()
    {
        if (this.myCharacter != null)
            this.myCharacter.Values.saveSkillsFromPlayer(this);
    }
    #endregion

    #region Buff methods
    /// <summary>
    /// After the local add, the managing peer replicates it: a non-stackable buff sends duration,
    /// remaining time and serialized data, and a stackable buff sends its stack count, with both
    /// time fields filled from its remaining time.
    /// </summary>
    public override void addBuff(BaseBuff buff)
    {
        base.addBuff(buff);
        if (meIsManaging)
        {
            BaseStackableBuff sb = buff as BaseStackableBuff;

            if (sb == null)
            {
                var ev = EventBuffReceive.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
                ev.BuffID = buff.ID;
                ev.Duration = buff.Duration;
                ev.RemTime = buff.RemainingTime;
                ev.Data = buff.SerializeBuffData();
                ev.Send();
            }
            else
            {
                var sev = EventBuffChangedStacks.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
                sev.BuffID = sb.ID;
                sev.Duration = sb.RemainingTime;
                sev.RemTime = sb.RemainingTime;
                sev.Stacks = sb.CurrentStacks;
                sev.Data = sb.SerializeBuffData();
                sev.Send();
            }
        }
    }
    #endregion

    #region ActionBar Methods
    public string getActionBarData(int slotID)
    {
        return this.myCharacter.Values.getActionBarData(slotID);
    }

    public void setActionBarData(int slotID, string data)
    {
        // An unchanged value returns early, so OnActionBarChanged fires only on a real change.
        if (this.getActionBarData(slotID) == data)
            return;
        this.myCharacter.Values.setActionBarData(slotID, data);

        if (this.OnActionBarChanged != null)
            this.OnActionBarChanged(this, null);
    }

    /// <summary>
    /// Scans slots 0 to UI_ACTION_BAR_SLOTS − 1; null or empty data counts as free, and -1 means
    /// the bar is full.
    /// </summary>
    public int getEmptyActionBarSlot()
    {
        for (int i = 0; i < CGlobals.UI_ACTION_BAR_SLOTS; i++)
        {
            if (string.IsNullOrEmpty(this.getActionBarData(i)))
                return i;
        }
        return -1;
    }
    #endregion

    #region Die and respawn
    public override void updateDeadState()
    {
        // The listed objects are active while alive and inactive while dead; this dereferences
        // PlayerCustomization, which SetCustomization assigns.
        if (this.PlayerCustomization.InactivateObjectsWhenDead != null)
        {
            foreach (GameObject go in this.PlayerCustomization.InactivateObjectsWhenDead)
                go.SetActive(!this.IsDead);
        }
    }

    /// <summary>
    /// Visuals and durability loss come first. The last position is reset to the spawn point before
    /// saving, so a reload puts the player at spawn. The local event is raised before the managing
    /// peer notifies the player's connection.
    /// </summary>
    protected override void OnDie()
    {
        // Call die events
        this.updateDeadState();

        //*** Apply Durability Loss ***//
        this.Equipment.reduceDurability(CGlobals.PLAYER_DURABILITY_LOSS_ON_DEATH);

        this.myCharacter.LastPosition = this.myCharacter.SpawnPosition;
        this.myCharacter.LastDirection = this.myCharacter.SpawnDirection;

        GameVars.Session.SaveGame();

        if (this.OnPlayerDie != null)
            this.OnPlayerDie(this, null);
        if (meIsManaging)
        {
            var conn = GameVars.Session.getConnectionFromPlayer(this);
            var ev = EventPlayerDie.Create(conn, ReliabilityModes.ReliableOrdered);
            ev.Send();
        }
    }

    public void SetSpawnPoint()
    {
        // Only the yaw is stored as the spawn direction.
        myCharacter.SpawnPosition = this.Position;
        myCharacter.SpawnDirection = this.Rotation.eulerAngles.y;
    }

    public void Respawn()
    {
        // Only the server or singleplayer revives, heals, teleports and announces. A client asks
        // the entity's owner with EventPlayerTryRespawn and changes nothing locally.
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            this.IsDead = false;
            this.healFull();
            EntityManager.TeleportPlayerToSpawnPoint(this);

            if (meIsManaging)
            {
                var conn = GameVars.Session.getConnectionFromPlayer(this);
                var ev = EventPlayerRespawn.Create(conn, ReliabilityModes.ReliableOrdered);
                ev.Send();
            }

            if (this.OnPlayerRespawn != null)
                this.OnPlayerRespawn(this, null);
        }
        else
        {
            EventPlayerTryRespawn respawnEvent = EventPlayerTryRespawn.Create(this.BoltEntity, EntityTargets.OnlyOwner);
            respawnEvent.Send();
        }
    }
    #endregion

    #region Loading Screen Stuff

    public bool TutorialMode
    {
        get { return m_tutorialMode; }
        set { m_tutorialMode = value; }
    }

	public bool IsLoading
	{
		get { return m_loadingMode; }
	}

    public override bool IsFreezed
    {
        get
        {
            // Loading or tutorial mode freezes the player on top of whatever the base class
            // decides.
            return m_loadingMode || m_tutorialMode || base.IsFreezed;
        }
    }

    public override bool CanAttack
	{
		get
		{
			return base.CanAttack && !this.IsLoading && !m_tutorialMode;
		}
	}

	public override bool CanReceiveDamage
	{
		get
		{
			return !this.m_loadingMode && !this.m_tutorialMode && base.CanReceiveDamage;
		}
	}

	/// <summary>
	/// OnLoadingModeChanged fires only when the mode actually changes.
	/// </summary>
	public void setLoadingMode(bool b)
	{
		bool prevMode = this.m_loadingMode;
		this.m_loadingMode = b;
		if (this.OnLoadingModeChanged != null && this.m_loadingMode != prevMode)
			this.OnLoadingModeChanged(this, null);
		// Because m_loadingMode already equals b, this reduces to b being false: a client tells
		// the server loading finished on every call with false, including repeated ones.
		if (!this.m_loadingMode && !b && GameVars.Session.IsClient)
		{
			EventLoadingFinished lfp = EventLoadingFinished.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
			lfp.Send();
		}
	}
	#endregion

	#region Teleportation
	/// <summary>
	/// The managing peer sends the new camera yaw to the player's connection; otherwise the local
	/// camera is rotated directly.
	/// </summary>
	public override void doTeleportation(Vector3 target, int regionID, string dungeonID, float rotation)
	{
		base.doTeleportation(target, regionID, dungeonID, rotation);
        if (meIsManaging)
        {
            var conn = GameVars.Session.getConnectionFromPlayer(this);
            var ev = EventPlayerTeleportation.Create(conn, ReliabilityModes.ReliableOrdered);
            ev.CameraRotation = rotation;
            ev.Send();
        }
        else
        {
            CameraController.Instance.setRotationX(rotation);
        }
	}

	/// <summary>
	/// Runs only on the managing peer. The biome comes from the current dungeon when interior and
	/// from the world generator at the position otherwise. For interiors, after EventChangeArea is
	/// sent, the dungeon's type name and its serialized data are streamed on the dungeon data
	/// channel.
	/// </summary>
	private void AreaChanged(object sender, EventArgs args)
	{
        if (this.meIsManaging)
        {
            var conn = GameVars.Session.getConnectionFromPlayer(this);
            var ev = EventChangeArea.Create(conn, ReliabilityModes.ReliableOrdered);
            WorldBiomeToken wbt = null;
            DungeonGeneratorBase dga = null;
            if (this.IsInterior)
            {
                dga = DungeonManager.Instance.getDungeon(this.DungeonID);
                wbt = dga.MyBiome.GetProtocolToken();
            }
            else
            {
                wbt = TalDoriaWorldGen.getBiomeFromPosition(this.Position).GetProtocolToken();
            }
            ev.Biome = wbt;
            ev.IsInterior = this.IsInterior;
            ev.Send();

            if (this.IsInterior)
            {
                MemoryStream ms = new MemoryStream();
                CUtils.WriteToStream(ms, dga.GetType().ToString());
                dga.SerializeMP(ms);
                MultiplayerGameManager.StreamBytes(conn, MultiplayerGameManager.DungeonDataChannel, ms.ToArray());
            }
        }
	}
	#endregion

	#region Item and Equipment Methods
    public void changeGold(int gold)
    {
        // Positive values add gold and negative ones remove it, through the event system with
        // reason Bonus.
        this.ReceiveEvent(new ChangeGoldEvent(gold, ECauseReason.Bonus));
    }

    public override void OnGoldChangeEvent(ChangeGoldEvent rge)
    {
        base.OnGoldChangeEvent(rge);
        if (rge.IsUsed || rge.IsCancelled)
            return;

        // A negative change is added to the unsigned gold through a long conversion. If a negative
        // change is larger than the current gold, the result stops at zero.
        this.Gold = (uint)Math.Max(0L, (long)this.Gold + rge.GoldChange);
        // With 30 gold and a change of −50, gold becomes 0, yet listeners and the network event
        // still receive −50, not the applied difference.
        rge.setUsed();
        if (this.OnGoldChanged != null)
            this.OnGoldChanged(this, new GoldChangeEventArgs(rge));

        if (meIsManaging)
        {
            var ev = EventPlayerGoldChange.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.Change = rge.GoldChange;
            ev.Reason = (int)rge.Reason;
            ev.Send();
        }
    }

    protected override void EquipmentDurabilityChanged(object sender, InventoryChangedEventArgs args)
    {
        ItemEquipmentContainer container = sender as ItemEquipmentContainer;
        if (container == null)
            return;
        ItemEquipment eq = container.getEquipment((EEquipmentSlot)args.Slot);

        // Only items with a maximum durability above zero are replicated, and the durability is
        // truncated to an int.
        if (meIsManaging && eq != null && eq.MaxDurability > 0)
        {
            var ev = EventInventoryDurabilityUpdate.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.Slot = args.Slot;
            ev.Durability = (int)eq.Durability;
            ev.Send();
        }
    }

    #region Server Side
    /// <summary>
    /// Money never enters the inventory: it becomes a gold event with reason Collected, and true is
    /// returned. Equipment whose slot is free and which can be equipped goes straight into the
    /// equipment; everything else goes to the backpack. A Pre handler that uses the event ends it
    /// early with true, and one that cancels it ends it with false.
    /// </summary>
    public override bool receiveItem(CountedItem item, ECauseReason reason)
    {
        ItemMoney m = item.Item as ItemMoney;
        if (m != null)
        {
            this.ReceiveEvent(new ChangeGoldEvent((int)m.Amount, ECauseReason.Collected));
            return true;
        }
        InventoryChangedEvent ice = null;
        ItemEquipment eq = item.Item as ItemEquipment;

        // When this test fails, ice stays null and the item goes to the backpack; if addEquipment
        // fails, ice is cancelled and the backpack is not tried.
        if (eq != null && this.Equipment.hasSpace(eq.Slot) && this.Equipment.canEquip(eq))
        {
            ice = new InventoryChangedEvent(true, eq, reason);
            EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
            if (ice.IsUsed || ice.IsCancelled)
                return !ice.IsCancelled;
            if (!this.Equipment.addEquipment(eq))
            {
                ice.setCancelled(BaseEvent.ECancelReason.Inventory_Unknown);
            }
        }

        if (ice == null)
        {
            ice = new InventoryChangedEvent(item, reason);
            EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
            if (ice.IsUsed || ice.IsCancelled)
                return !ice.IsCancelled;
            if (!this.Backpack.hasSpace(item))
            {
                ice.setCancelled(BaseEvent.ECancelReason.Inventory_NotEnoughSpace);
            }
            else if (!this.Backpack.AddItem(item))
            {
                ice.setCancelled(BaseEvent.ECancelReason.Inventory_Unknown);
            }
        }
        ice.setUsed();
        // Post handlers see cancelled events too, before the method returns false.
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;

        if (this.OnItemChanged != null)
            this.OnItemChanged(this, new ItemChangedEventArgs(item, reason));
        // The server tells the player's connection which item arrived and why.
        if (meIsManaging)
        {
            var ev = EventInventoryServerAdd.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
            ev.NewCountedItem = item.asProtocolToken();
            ev.Reason = (int)reason;
            ev.Send();
        }
        return true;
    }

    /// <summary>
    /// For each entry, the method takes from backpack slots holding that item until the count is
    /// met: needing 7 with stacks of 5 and 4 removes 5 and then 2. It returns false at the first
    /// shortage, and removals already made stay in place.
    /// </summary>
    public bool removeItems(CountedItem[] items)
    {
        foreach (CountedItem item in items)
        {
            int cnt = item.Count;
            while (cnt > 0)
            {
                int slotid = this.Backpack.getItemSlot(item.Item);
                if (slotid < 0)
                    return false;
                SlotItem sitm = this.Backpack.getItemFromSlot(slotid);
                if (sitm == null)
                    return false;
                ushort amount = (ushort)Mathf.Min(sitm.Count, cnt);
                cnt -= amount;
                if (!this.removeItem(slotid, amount, ECauseReason.Use, false))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Guards reject the dead, amounts below 1, negative slots and amounts larger than the stack.
    /// Unless replicated is true, a client sends the removal to the server and a managing server
    /// sends it to the player's connection.
    /// </summary>
    public bool removeItem(int slotid, ushort amount, ECauseReason reason, bool replicated)
    {
        if (this.IsDead || amount < 1 || slotid < 0)
            return false;
        SlotItem sitm = this.Backpack.getItemFromSlot(slotid);

        if (sitm == null || amount > sitm.Count)
            return false;
        InventoryChangedEvent ice = new InventoryChangedEvent(sitm, amount, reason);
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsUsed || ice.IsCancelled)
            return !ice.IsCancelled;
        if (!this.Backpack.RemoveItemAt(slotid, amount))
        {
            ice.setCancelled(BaseEvent.ECancelReason.Inventory_CouldNotFindItem);
        }
        ice.setUsed();
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;

        if (this.OnItemChanged != null)
            this.OnItemChanged(this, new ItemChangedEventArgs(new CountedItem(sitm.Item, amount), reason));
        if (!replicated)
        {
            if (GameVars.Session.IsClient)
            {
                EventInventoryRemove ev = EventInventoryRemove.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
                ev.SlotID = slotid;
                ev.Amount = amount;
                ev.Reason = (int)reason;
                ev.Send();
            }
            else if (meIsManaging)
            {
                var ev = EventInventoryServerRemove.Create(GameVars.Session.getConnectionFromPlayer(this), ReliabilityModes.ReliableOrdered);
                ev.SlotID = slotid;
                ev.Amount = amount;
                ev.Reason = (int)reason;
                ev.Send();
            }
        }
        return true;
    }

    /// <summary>
    /// The Pre and Post checks match removeItem. On success, the server or singleplayer spawns a
    /// shared drop at the player's position, region and dungeon.
    /// </summary>
    public bool dropItem(int slotid, ushort amount)
    {
        if (this.IsDead || amount < 1 || slotid < 0)
            return false;
        SlotItem sitm = this.Backpack.getItemFromSlot(slotid);

        if (sitm == null || amount > sitm.Count)
            return false;
        InventoryChangedEvent ice = new InventoryChangedEvent(sitm, amount);
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsUsed || ice.IsCancelled)
            return !ice.IsCancelled;
        if (!this.Backpack.RemoveItemAt(slotid, amount))
        {
            ice.setCancelled(BaseEvent.ECancelReason.Inventory_Unknown);
        }
        ice.setUsed();
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;
        // Only the server or a singleplayer session spawns the world drop. A client removes the
        // item locally and sends EventInventoryDrop so the server does the spawn.
        if (GameVars.Session.IsServerOrSingleplayer)
        {
            DropManager.Instance.spawnSharedDrop(new CountedItem(sitm.Item, amount),
                this.Position, this.RegionID, this.DungeonID);
        }
        // Event messages
        if (sitm != null && this.OnItemChanged != null)
            this.OnItemChanged(this, new ItemChangedEventArgs(new CountedItem(sitm.Item, amount), ECauseReason.Dropping));
        if (GameVars.Session.IsClient)
        {
            EventInventoryDrop ev = EventInventoryDrop.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            ev.SlotID = slotid;
            ev.Amount = amount;
            ev.Send();
        }
        return true;
    }

    public bool equipItem(int backpackslot, bool modifier)
    {
        SlotItem sitm = this.Backpack.getItemFromSlot(backpackslot);
        if (sitm == null)
            return false;
        // A non-equipment item becomes null here, so the other overload returns false.
        return this.equipItem(sitm.Item as ItemEquipment, modifier);
    }

    /// <summary>
    /// The item must be equippable and sit in a unique backpack slot. With modifier set, a ring
    /// targets Ring2. If equip.Slot has no space, the item in the chosen slot is removed and put
    /// back into the backpack after the new item is equipped. A client then sends the backpack slot
    /// and modifier to the server.
    /// </summary>
    public bool equipItem(ItemEquipment equip, bool modifier)
    {
        if (equip == null || this.IsDead || !this.Equipment.canEquip(equip))
            return false;

        int backpackslot = this.Backpack.getUniqueItemSlot(equip);

        if (backpackslot < 0)
            return false;
        InventoryChangedEvent ice = new InventoryChangedEvent(true, equip, ECauseReason.InventoryChanged);
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsUsed || ice.IsCancelled)
            return !ice.IsCancelled;
        // Remove from Backpack
        if (this.Backpack.RemoveUniqueItemStack(equip))
        {
            bool emptyspace = this.Equipment.hasSpace(equip.Slot);
            EEquipmentSlot slot = equip.Slot;
            if (modifier && equip.Slot == EEquipmentSlot.Ring)
            {
                slot = EEquipmentSlot.Ring2;
            }
            ItemEquipment replace = null;

            //If has no space, remove equipped item
            if (!emptyspace)
            {
                replace = this.Equipment.getEquipment(slot);
                if (replace != null)
                    this.Equipment.remEquipment(slot, true);
            }
            // Equip new item
            this.Equipment.addEquipment(equip);

            if (replace != null)
                this.Backpack.AddItem(replace);
        }
        else
        {
            ice.setCancelled(BaseEvent.ECancelReason.Inventory_CouldNotFindItem);
        }
        ice.setUsed();
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;
        // Generate multiplayer event
        if (GameVars.Session.IsClient)
        {
            EventInventoryEquip ev = EventInventoryEquip.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            ev.SlotID = backpackslot;
            ev.Modifier = modifier;
            ev.Send();
        }
        return true;
    }

    public bool unequipItem(EEquipmentSlot slot)
    {
        if (this.IsDead || !this.Equipment.hasEquipped(slot))
            return false;
        ItemEquipment eq = this.Equipment.getEquipment(slot);
        if (eq == null)
            return false;

        InventoryChangedEvent ice = new InventoryChangedEvent(false, eq, ECauseReason.InventoryChanged);
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsUsed || ice.IsCancelled)
            return !ice.IsCancelled;
        // The backpack add comes first, so the item is unequipped only when the backpack accepted
        // it; otherwise the event is cancelled as not enough space.
        if (Backpack.AddItem(new CountedItem(eq, 1)))
        {
            this.Equipment.remEquipment(slot);
        }
        else
        {
            ice.setCancelled(BaseEvent.ECancelReason.Inventory_NotEnoughSpace);
        }
        ice.setUsed();
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;
        if (GameVars.Session.IsClient)
        {
            EventInventoryUnEquip ev = EventInventoryUnEquip.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            ev.SlotID = (int)slot;
            ev.Send();
        }
        return true;
    }

    public bool useConsumable(ItemConsumable consumable)
    {
        if (consumable == null || this.IsDead)
            return false;
        int slotid = this.Backpack.getItemSlot(consumable);
        // An item not found in the backpack gives a negative slot, which useConsumableAt rejects.
        return this.useConsumableAt(slotid);
    }

    public bool useConsumableAt(int slotid)
    {
        if (this.IsDead || slotid < 0)
            return false;
        SlotItem sitm = this.Backpack.getItemFromSlot(slotid);
        if (sitm == null)
            return false;
        ItemConsumable cons = sitm.Item as ItemConsumable;
        if (cons == null)
            return false;

        InventoryChangedEvent ice = new InventoryChangedEvent(cons);
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Pre, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsUsed || ice.IsCancelled)
            return !ice.IsCancelled;
        // One unit is removed only when Use returns true. The method still returns true after a
        // Use that returned false, as long as no handler cancelled the event.
        if (cons.Use(this))
        {
            this.Backpack.RemoveItemAt(slotid, 1);
        }
        ice.setUsed();
        EventManager.Instance.raiseEvent(this, EventManager.EConditionType.Post, EventManager.EEventType.InventoryChangedEvent, ice);
        if (ice.IsCancelled)
            return false;
        if (GameVars.Session.IsClient)
        {
            EventInventoryUse ev = EventInventoryUse.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            ev.SlotID = slotid;
            ev.Send();
        }
        return true;
    }

    #region Inventory General methods
    /// <summary>
    /// Within the backpack, the same item ID on a target with space is stacked, and with modALT an
    /// empty target receives a split; every other case swaps the two slots if each side accepts the
    /// other item. Equipment modifiers are refreshed and change events sent for the involved
    /// inventories even if nothing moved, while the server is told only on success.
    /// </summary>
    public bool swapItems(EInventoryType from, int slotfrom, EInventoryType to, int slotto, bool modALT)
    {
        if (this.IsDead)
            return false;
        // Generate multiplayer event
        bool retval = false;

        SlotItem sfrom = this.getItem(from, slotfrom);
        SlotItem sto = this.getItem(to, slotto);

        // Backpack Stacking
        if (from == EInventoryType.Backpack && from == to)
        {
            // Stack items
            if (!retval && sfrom != null && sto != null &&
                sfrom.Item.ID == sto.Item.ID && sto.getSpace() > 0)
            {
                // Stack size 20, source 15, target 12: the total of 27 exceeds 20, so the target
                // is set to 20 and the source keeps 7.
                int count = sfrom.Count + sto.Count;

                if (count <= sto.StackSize)
                {
                    sto.SetCount((ushort)count);
                    this.putItem(from, slotfrom, null);
                    this.putItem(to, slotto, sto);
                }
                else
                {
                    sto.SetCount(sto.StackSize);
                    sfrom.SetCount((ushort)(count - sto.StackSize));
                    this.putItem(from, slotfrom, sfrom);
                    this.putItem(to, slotto, sto);
                }
                retval = true;
            }
            // Split items
            if (!retval && sfrom != null && sto == null && modALT && sfrom.Count > 1)
            {
                // split it
                ushort half = (ushort)(sfrom.Count / 2);
                // Splitting 7 gives half = 3 for the new stack and leaves 4. retval stays false,
                // so the swap below then exchanges them: the target ends with 4, the source with
                // 3.
                sto = new SlotItem(slotto, sfrom.Item, half);
                sfrom.SetCount((ushort)(sfrom.Count - half));
                this.putItem(from, slotfrom, sfrom);
                this.putItem(to, slotto, sto);
            }
        }

        if (!retval && this.canPutItem(to, slotto, sfrom) && (sto == null || this.canPutItem(from, slotfrom, sto)))
        {
            this.putItem(to, slotto, sfrom);
            this.putItem(from, slotfrom, sto);
            retval = true;
        }
        this.Equipment.refreshModifier();

        // Send sync request
        this.sendInventoryUpdate(from);
        if (from != to)
            this.sendInventoryUpdate(to);

        if (GameVars.Session.IsClient)
        {
            if (retval)
            {
                EventInventoryMove ev = EventInventoryMove.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
                ev.Type1 = (int)from;
                ev.SlotID1 = slotfrom;
                ev.Type2 = (int)to;
                ev.SlotID2 = slotto;
                ev.ModALT = modALT;
                ev.Send();
            }
        }
        return retval;
    }

    private SlotItem getItem(EInventoryType invType, int slot)
    {
        switch (invType)
        {
            case EInventoryType.Equipment:
                ItemEquipment eq = this.Equipment.getEquipment((EEquipmentSlot)slot);
                // Equipment is wrapped in a new SlotItem, and the slot index is read as an
                // EEquipmentSlot.
                return eq != null ? new SlotItem(eq) : null;
            case EInventoryType.Backpack:
                return this.Backpack.getItemFromSlot(slot);
        }
        return null;
    }

    private void putItem(EInventoryType invType, int slot, SlotItem item)
    {
        switch (invType)
        {
            case EInventoryType.Equipment:
                // The current item is removed before the new one is added, and null leaves the
                // slot empty.
                this.Equipment.remEquipment((EEquipmentSlot)slot, true);
                if (item != null)
                    this.Equipment.addEquipment(item.Item as ItemEquipment, true);
                break;
            case EInventoryType.Backpack:
                if (item == null)
                    this.Backpack.RemoveItemStackAt(slot);
                else
                    this.Backpack.setItem(new SlotItem(slot, item.Item, item.Count));
                break;
        }
    }

    private bool canPutItem(EInventoryType to, int slotto, SlotItem item)
    {
        switch (to)
        {
            // Equipment slots accept only equipment whose own slot matches the index; the backpack
            // accepts anything.
            case EInventoryType.Equipment:
                ItemEquipment eq = item.Item as ItemEquipment;
                if (eq == null)
                    return false;
                return eq.Slot == (EEquipmentSlot)slotto;
        }
        return true;
    }

    private void sendInventoryUpdate(EInventoryType invType)
    {
        switch (invType)
        {
            case EInventoryType.Equipment:
                this.Equipment.sendChangeEvent();
                break;
            case EInventoryType.Backpack:
                this.Backpack.sendChangeEvent();
                break;
        }
    }
    
    #endregion
    #endregion
    #endregion
}
