// Stand-in for the code Photon Bolt's compiler generates from the project's network assets: prefab ids, events, states, the movement command.
using System.Linq;
using Bolt;
using UnityEngine;

public static class BoltPrefabs
{
    public static readonly PrefabId GroundEffectField = new PrefabId(1);
    public static readonly PrefabId Human = new PrefabId(2);
    public static readonly PrefabId SessionObject = new PrefabId(3);
    public static readonly PrefabId SharedWorldDrop = new PrefabId(4);
    public static readonly PrefabId TreasureChest = new PrefabId(5);
    public static readonly PrefabId WorldBreakable = new PrefabId(6);
    public static readonly PrefabId WorldRegrowResource = new PrefabId(7);
    public static readonly PrefabId WorldResource = new PrefabId(8);
    public static readonly PrefabId Mob = new PrefabId(9);
    public static readonly PrefabId NPC = new PrefabId(10);
    internal static string NameOf(PrefabId id) =>
        typeof(BoltPrefabs).GetFields().FirstOrDefault(f => ((PrefabId)f.GetValue(null)).Value == id.Value)?.Name ?? id.ToString();
}

// Events: one field per event property.
public class EventBuffChangedStacks : Bolt.Event<EventBuffChangedStacks> { public int BuffID, Stacks; public float Duration, RemTime; public IProtocolToken Data; }
public class EventBuffReceive : Bolt.Event<EventBuffReceive> { public int BuffID; public float Duration, RemTime; public IProtocolToken Data; }
public class EventCastSkill : Bolt.Event<EventCastSkill> { public string ID; public Vector3 GT; }
public class EventChangeActionBar : Bolt.Event<EventChangeActionBar> { public int SlotID; public string Data; }
public class EventChangeArea : Bolt.Event<EventChangeArea> { public bool IsInterior; public IProtocolToken Biome; }
public class EventChatMessage : Bolt.Event<EventChatMessage> { public string Message; public IProtocolToken Item; }
public class EventChatServerMessage : Bolt.Event<EventChatServerMessage> { public string Name, Text; public int Rank; public bool TextIsKey; public IProtocolToken Item; }
public class EventCollectDrop : Bolt.Event<EventCollectDrop> { public int ID; }
public class EventCraftingAnswer : Bolt.Event<EventCraftingAnswer> { public bool IsSuccess, CraftingProcess; public float Time; }
public class EventCraftingCancel : Bolt.Event<EventCraftingCancel> { }
public class EventCraftingClose : Bolt.Event<EventCraftingClose> { }
public class EventCraftingStart : Bolt.Event<EventCraftingStart> { public string RecipeID; }
public class EventCreateDrop : Bolt.Event<EventCreateDrop> { public string PrefabName; public int ID, Rarity; public Vector3 Position, Target; public bool AutoCollect, IsItem; }
public class EventDropReceiveAnswer : Bolt.Event<EventDropReceiveAnswer> { public int ID, Reason; }
public class EventGetDevAccess : Bolt.Event<EventGetDevAccess> { }
public class EventGotHit : Bolt.Event<EventGotHit> { }
public class EventHitNumber : Bolt.Event<EventHitNumber> { public Vector3 Position; public bool IsAttacker; public int Value, NumberType; }
public class EventInventoryChangeStyle : Bolt.Event<EventInventoryChangeStyle> { public int SlotID; public string Style; }
public class EventInventoryDrop : Bolt.Event<EventInventoryDrop> { public int SlotID, Amount; }
public class EventInventoryDurabilityUpdate : Bolt.Event<EventInventoryDurabilityUpdate> { public int Slot, Durability; }
public class EventInventoryEquip : Bolt.Event<EventInventoryEquip> { public int SlotID; public bool Modifier; }
public class EventInventoryMove : Bolt.Event<EventInventoryMove> { public int Type1, SlotID1, Type2, SlotID2; public bool ModALT; }
public class EventInventoryRemove : Bolt.Event<EventInventoryRemove> { public int SlotID, Amount, Reason; }
public class EventInventoryServerAdd : Bolt.Event<EventInventoryServerAdd> { public IProtocolToken NewCountedItem; public int Reason; }
public class EventInventoryServerRemove : Bolt.Event<EventInventoryServerRemove> { public int SlotID, Amount, Reason; }
public class EventInventorySlotIncrease : Bolt.Event<EventInventorySlotIncrease> { }
public class EventInventoryUnEquip : Bolt.Event<EventInventoryUnEquip> { public int SlotID; }
public class EventInventoryUse : Bolt.Event<EventInventoryUse> { public int SlotID; }
public class EventLoadingFinished : Bolt.Event<EventLoadingFinished> { }
public class EventNewSkillLearned : Bolt.Event<EventNewSkillLearned> { public string SkillID; }
public class EventPlayerDie : Bolt.Event<EventPlayerDie> { }
public class EventPlayerGoldChange : Bolt.Event<EventPlayerGoldChange> { public int Change, Reason; }
public class EventPlayerRespawn : Bolt.Event<EventPlayerRespawn> { }
public class EventPlayerTeleportation : Bolt.Event<EventPlayerTeleportation> { public float CameraRotation; }
public class EventPlayerTryRespawn : Bolt.Event<EventPlayerTryRespawn> { }
public class EventPlayerXPReceived : Bolt.Event<EventPlayerXPReceived> { public int Amount, Reason; }
public class EventReceiveChunk : Bolt.Event<EventReceiveChunk> { public IProtocolToken ChunkPositions; }
public class EventRecipeLearned : Bolt.Event<EventRecipeLearned> { public string RecipeID; }
public class EventSendAnnouncement : Bolt.Event<EventSendAnnouncement> { public bool Screen; public IProtocolToken TextToken; }
public class EventShopAnswer : Bolt.Event<EventShopAnswer> { public bool IsSell, IsSuccess; }
public class EventShopBuy : Bolt.Event<EventShopBuy> { public int ID, Amount; }
public class EventShopClose : Bolt.Event<EventShopClose> { }
public class EventShopSell : Bolt.Event<EventShopSell> { public int ID, Amount; }
public class EventSpawnEffect : Bolt.Event<EventSpawnEffect> { public string Effect; public float Time; public Vector3 Position, Forward; public bool SetParent; }
public class EventTalkingAnswer : Bolt.Event<EventTalkingAnswer> { public int Answer; }
public class EventTalkingClose : Bolt.Event<EventTalkingClose> { }
public class EventTeleporterStoneAnswer : Bolt.Event<EventTeleporterStoneAnswer> { public bool IsSuccess; }
public class EventTeleporterStoneClose : Bolt.Event<EventTeleporterStoneClose> { }
public class EventTeleporterStoneExecution : Bolt.Event<EventTeleporterStoneExecution> { public string ID; }
public class EventUpgradeAdd : Bolt.Event<EventUpgradeAdd> { public string UpgradeID; }
public class EventUpgradeAnswer : Bolt.Event<EventUpgradeAnswer> { public bool IsSuccess; }
public class EventUpgradeClose : Bolt.Event<EventUpgradeClose> { }
public class EventUpgradeExecution : Bolt.Event<EventUpgradeExecution> { }

// States: one interface per state asset, one class implementing it (callbacks run when a value changes).
public interface ILivingState : IState
{
    float GravityFactor { get; set; }
    float Health { get; set; }
    float MaxHealth { get; set; }
    float Stamina { get; set; }
    float MaxStamina { get; set; }
    float Adrenaline { get; set; }
    float MaxAdrenaline { get; set; }
    float Focus { get; set; }
    float MaxFocus { get; set; }
    float Mana { get; set; }
    float MaxMana { get; set; }
    Color BaseColor { get; set; }
    IProtocolToken VisualGroup { get; set; }
    IProtocolToken Customization { get; set; }
    float Size { get; set; }
    string Name { get; set; }
    int Level { get; set; }
    int FactionID { get; set; }
    bool Interactable { get; set; }
    int CraftingTable { get; set; }
    bool IsDead { get; set; }
    bool IsMezzed { get; set; }
    bool IsStunned { get; set; }
    int MobStage { get; set; }
    int SpellAnimID { get; set; }
    float MoveForwards { get; set; }
    float MoveUpwards { get; set; }
    float MoveSideways { get; set; }
    float MoveSpeed { get; set; }
    bool IsMoving { get; set; }
    bool IsJumping { get; set; }
    bool IsFalling { get; set; }
    bool AttackBase { get; set; }
    bool IsAttacking { get; set; }
    float CastTime { get; set; }
    int WeaponType { get; set; }
    float AttackSpeed { get; set; }
    void CastAnim();
    void SpellAnim();
}

public class LivingState : NetworkState, ILivingState
{
    float gravityFactor, health, maxHealth, stamina, maxStamina, adrenaline, maxAdrenaline, focus, maxFocus, mana, maxMana, size;
    float moveForwards, moveUpwards, moveSideways, moveSpeed, castTime, attackSpeed;
    int level, factionID, craftingTable, mobStage, spellAnimID, weaponType;
    bool interactable, isDead, isMezzed, isStunned, isMoving, isJumping, isFalling, attackBase, isAttacking;
    Color baseColor;
    IProtocolToken visualGroup, customization;
    string name;
    public float GravityFactor { get => gravityFactor; set => Set(ref gravityFactor, value, "GravityFactor"); }
    public float Health { get => health; set => Set(ref health, value, "Health"); }
    public float MaxHealth { get => maxHealth; set => Set(ref maxHealth, value, "MaxHealth"); }
    public float Stamina { get => stamina; set => Set(ref stamina, value, "Stamina"); }
    public float MaxStamina { get => maxStamina; set => Set(ref maxStamina, value, "MaxStamina"); }
    public float Adrenaline { get => adrenaline; set => Set(ref adrenaline, value, "Adrenaline"); }
    public float MaxAdrenaline { get => maxAdrenaline; set => Set(ref maxAdrenaline, value, "MaxAdrenaline"); }
    public float Focus { get => focus; set => Set(ref focus, value, "Focus"); }
    public float MaxFocus { get => maxFocus; set => Set(ref maxFocus, value, "MaxFocus"); }
    public float Mana { get => mana; set => Set(ref mana, value, "Mana"); }
    public float MaxMana { get => maxMana; set => Set(ref maxMana, value, "MaxMana"); }
    public Color BaseColor { get => baseColor; set => Set(ref baseColor, value, "BaseColor"); }
    public IProtocolToken VisualGroup { get => visualGroup; set => Set(ref visualGroup, value, "VisualGroup"); }
    public IProtocolToken Customization { get => customization; set => Set(ref customization, value, "Customization"); }
    public float Size { get => size; set => Set(ref size, value, "Size"); }
    public string Name { get => name; set => Set(ref name, value, "Name"); }
    public int Level { get => level; set => Set(ref level, value, "Level"); }
    public int FactionID { get => factionID; set => Set(ref factionID, value, "FactionID"); }
    public bool Interactable { get => interactable; set => Set(ref interactable, value, "Interactable"); }
    public int CraftingTable { get => craftingTable; set => Set(ref craftingTable, value, "CraftingTable"); }
    public bool IsDead { get => isDead; set => Set(ref isDead, value, "IsDead"); }
    public bool IsMezzed { get => isMezzed; set => Set(ref isMezzed, value, "IsMezzed"); }
    public bool IsStunned { get => isStunned; set => Set(ref isStunned, value, "IsStunned"); }
    public int MobStage { get => mobStage; set => Set(ref mobStage, value, "MobStage"); }
    public int SpellAnimID { get => spellAnimID; set => Set(ref spellAnimID, value, "SpellAnimID"); }
    public float MoveForwards { get => moveForwards; set => Set(ref moveForwards, value, "MoveForwards"); }
    public float MoveUpwards { get => moveUpwards; set => Set(ref moveUpwards, value, "MoveUpwards"); }
    public float MoveSideways { get => moveSideways; set => Set(ref moveSideways, value, "MoveSideways"); }
    public float MoveSpeed { get => moveSpeed; set => Set(ref moveSpeed, value, "MoveSpeed"); }
    public bool IsMoving { get => isMoving; set => Set(ref isMoving, value, "IsMoving"); }
    public bool IsJumping { get => isJumping; set => Set(ref isJumping, value, "IsJumping"); }
    public bool IsFalling { get => isFalling; set => Set(ref isFalling, value, "IsFalling"); }
    public bool AttackBase { get => attackBase; set => Set(ref attackBase, value, "AttackBase"); }
    public bool IsAttacking { get => isAttacking; set => Set(ref isAttacking, value, "IsAttacking"); }
    public float CastTime { get => castTime; set => Set(ref castTime, value, "CastTime"); }
    public int WeaponType { get => weaponType; set => Set(ref weaponType, value, "WeaponType"); }
    public float AttackSpeed { get => attackSpeed; set => Set(ref attackSpeed, value, "AttackSpeed"); }
    /// <summary>
    /// Calling either trigger does nothing in this stub, and the interface has no trigger callback
    /// properties. In Bolt, calling a state trigger invokes its callback locally and sends the
    /// trigger to the other peers that receive this state.
    /// </summary>
    public void CastAnim() { }
    public void SpellAnim() { }
}

public interface IEffectFieldState : IState { string EffectPrefab { get; set; } }
public class EffectFieldState : NetworkState, IEffectFieldState
{
    string effectPrefab;
    public string EffectPrefab { get => effectPrefab; set => Set(ref effectPrefab, value, "EffectPrefab"); }
}

public interface ISessionState : IState { float Time { get; set; } int PlayerCount { get; set; } }
public class SessionState : NetworkState, ISessionState
{
    float time;
    int playerCount;
    public float Time { get => time; set => Set(ref time, value, "Time"); }
    public int PlayerCount { get => playerCount; set => Set(ref playerCount, value, "PlayerCount"); }
}

public interface ISharedDropState : IState
{
    int DropID { get; set; }
    string PrefabID { get; set; }
    int Rarity { get; set; }
    System.Action OnDropCollected { get; set; }
    void DropCollected();
}
public class SharedDropState : NetworkState, ISharedDropState
{
    int dropID, rarity;
    string prefabID;
    public int DropID { get => dropID; set => Set(ref dropID, value, "DropID"); }
    public string PrefabID { get => prefabID; set => Set(ref prefabID, value, "PrefabID"); }
    public int Rarity { get => rarity; set => Set(ref rarity, value, "Rarity"); }
    public System.Action OnDropCollected { get; set; }
    /// <summary>
    /// Only the handler set on this object runs, at once, and nothing is sent over the network. In
    /// Bolt, a state trigger invokes its callback on the peers that receive the state as well.
    /// </summary>
    public void DropCollected() => OnDropCollected?.Invoke();
}

public interface IWorldObjectState : IState
{
    int MyState { get; set; }
    bool Interactable { get; set; }
    void GotHit();
}
public class WorldObjectState : NetworkState, IWorldObjectState
{
    int myState;
    bool interactable;
    public int MyState { get => myState; set => Set(ref myState, value, "MyState"); }
    public bool Interactable { get => interactable; set => Set(ref interactable, value, "Interactable"); }
    /// <summary>
    /// Empty in this stub, so hitting a world object raises no callback here or on any other peer.
    /// In Bolt, a trigger on this state would.
    /// </summary>
    public void GotHit() { }
}

// The player movement command: input queued by the controller, result written by ExecuteCommand.
public interface ICommandPlayerMovementInput : ICommandInput
{
    Vector3 Move { get; set; }
    Vector3 Forward { get; set; }
    Vector3 AimPoint { get; set; }
    bool IsAttacking { get; set; }
    bool IsJumping { get; set; }
    int InteractFrame { get; set; }
}
public interface ICommandPlayerMovementResult
{
    Vector3 Position { get; set; }
    Quaternion Rotation { get; set; }
    Vector3 Velocity { get; set; }
    float VerticalSpeed { get; set; }
    bool IsJumping { get; set; }
    bool IsGrounded { get; set; }
}
public class CommandPlayerMovement : Command
{
    class InputData : ICommandPlayerMovementInput, ICommandSource
    {
        public Command Command { get; set; }
        public Vector3 Move { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 AimPoint { get; set; }
        public bool IsAttacking { get; set; }
        public bool IsJumping { get; set; }
        public int InteractFrame { get; set; }
    }
    class ResultData : ICommandPlayerMovementResult
    {
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public Vector3 Velocity { get; set; }
        public float VerticalSpeed { get; set; }
        public bool IsJumping { get; set; }
        public bool IsGrounded { get; set; }
    }
    public ICommandPlayerMovementInput Input { get; private set; }
    public ICommandPlayerMovementResult Result { get; } = new ResultData();
    public static ICommandPlayerMovementInput Create()
    {
        var cmd = new CommandPlayerMovement();
        cmd.Input = new InputData { Command = cmd };
        return cmd.Input;
    }
}
