/// <summary>
/// Shared enumerations for the game's items, crafting, stats, equipment, networking errors and
/// world content, plus ButtonTypes for previous and next controls with 0 as undefined. Many members
/// carry explicit numbers grouped in ranges (by tens, or the ranges named in region labels), which
/// leaves gaps so adding a member inside a gap does not shift existing values. Enums marked Flags
/// use powers of two so members combine with bitwise OR, and their All and combination members are
/// such unions.
/// </summary>
public enum ButtonTypes
{
	NotDefined = 0,
	Previous = 1,
	Next = 2,
}
public enum EBiomes
{
	Jungle,
	Middleages,
}
public enum EBreakableType
{
	_Unknown = 0,

	#region Middle Ages 1 -> 50
	MiddleAgesBox = 1,
	WellVase3 = 2,
	WellVase2 = 3,
	GYVase1 = 4,
	GYVase2 = 5,
	GYVase3 = 6,
	#endregion

	#region Jungle 51 - 192
	JungleSkull1 = 51,
	JungleStool1 = 52,
	JungleStool2 = 53,
	JungleVase1 = 54,
	#endregion
}
/// <summary>
/// Only Collected has an explicit value and the rest count up from it, so Dropping is 1 and
/// InventoryChanged is 11; inserting a member shifts every later number.
/// </summary>
public enum ECauseReason
{
	Collected = 0,
	Dropping,
	Destroy,
	Buy,
	Sell,
	EnemyDefeated,
	Crafting,
	Quest,
	Bonus,
	Resource,
	Use,
	InventoryChanged,
}
public enum EChestType
{
	_Unknown = 0,

	#region  Default Chests 1 -> 10
	DefaultBronze = 1,
	DefaultSilver = 2,
	DefaultGold = 3,

	StartChest = 4,
	BanditChest = 5,
	FoodChest = 6,
	#endregion

	#region Magic Chests id 11 -> ..
	MagicBronze = 11,
	MagicSilver = 12,
	MagicGold = 13,
	#endregion
}
/// <summary>
/// The inner comments give the block ranges; the food entries continue from AdvancedIngredients as
/// 62 to 65 instead of starting a block of their own.
/// </summary>
public enum ECraftingCategory
{
	None = 0,

	// Professions 1 - 10
	Cooking = 1,
	Melting = 2,
	WoodWorking = 3,
	Tailoring = 4,
	Leatherwork = 5,
	Alchemy = 6,
	Pets = 7,

	// Professions Upgrades 11 - 20
	UpgradeCooking = 11,
	UpgradeMelting = 12,
	UpgradeWoodWorking = 13,
	UpgradeTailoring = 14,
	UpgradeLeatherwork = 15,
	UpgradeAlchemy = 16,

	// Equipment by Category 21 - 30
	Sword = 21,
	Bow = 22,
	Scepter = 23,

	// Equipment by Slot 31 - 50
	HeadChain = 31,
	HeadLeather = 32,
	ChestChain = 33,
	ChestLeather = 34,
	ChestCloth = 35,
	HandChain = 36,
	HandLeather = 37,
	HandCloth = 38,
	Belt = 39,
	Feet = 40,
	Ring = 41,
	Amulet = 42,
	Back = 43,

	// Consumables 51 - 60
	Potions = 51,
	BuffPotion = 52,

	// Advanced Ingredients 61 - 70
	AdvancedIngredients = 61,

	// Food
	GrilledFood = 62,
	SaladFood = 63,
	PotFood = 64,
	PanFood = 65
}
public enum ECraftingTable
{
	None = 0,

	MasterSmith = 1,
	MasterCarpenter = 2,
	MasterTailor = 3,
	MasterTanner = 4,
	MasterAlchemist = 5,

	Fireplace = 11,
	Oven = 12,

	Furnace = 21,
	Anvil = 22,

	BenchSaw = 31,

	Loom = 41,

	LeatherworkingStation = 51,
}
public enum EDamageType
{
	Generic = 0,

	Physical = 1,

	Magical = 2,
}
public enum EDayNightCycles
{
	None = 0,

	Dungeon = 1,

	MiddleAgesForest = 2,

	MiddleAgesFarm = 3,

	MiddleAgesFlower = 4,

	MiddleAgesGraveyard = 5,

	JungleMaya = 6,

	JungleShroom = 7,
}
public enum EDirection
{
	North = 0,
	East,
	South,
	West
}
public enum EEquipmentClass
{
	None = 0,
	Chain,
	Leather,
	Cloth
}
/// <summary>
/// Back is set to 9, so 7 and 8 are unused; Amulet, Ring and Ring2 follow as 10 to 12, Pet jumps to
/// 15, and MAX_SLOTS is 16, one more than the highest slot.
/// </summary>
public enum EEquipmentSlot
{
	Head = 0,
	Chest,
	Hand,
	Belt,
	Feet,
	MainHand,
	OffHand,
	Back = 9,
	Amulet,
	Ring,
	Ring2,
	Pet = 15,
	MAX_SLOTS = 16
}
public enum EErrorType
{
	Unknown = 0,

	NoError = 1,

	//START: ForServer
	LobbyCreationFailed = 100,
	HostCreationFailed = 101,

	ServerShutdown = 200,
	//END: ForServer

	//START: ForClient
	BoltConnectFailed = 210,
	BoltConnectFailed_OwnTimeout = 211,
	BoltConnectRefused_Unknown = 220,
	BoltConnectRefused_AlreadyLoggedIn = 221,
	BoltConnectRefused_IncorrectPW = 222,
	PeerConnectFailed = 230,
	//END: ForClient

	//START: ForMatchmaking
	ServerTicketCanceled = 240,
	ServerTicketInvalid = 241,
	//END: ForMatchmaking
}
/// <summary>
/// All is 1+2+4+8 = 15, DustShardStone is 7 and DustShard is 3, so (stage &amp; Stone) != 0 is true
/// for All and DustShardStone but not for DustShard.
/// </summary>
[System.Flags]
public enum EGemStage
{
	None = 0,

	Dust = 1,

	Shard = 2,

	Stone = 4,

	Crystal = 8,

	All = Dust | Shard | Stone | Crystal,

	DustShardStone = Dust | Shard | Stone,

	DustShard = Dust | Shard
}
[System.Flags]
public enum EGemType
{
	None = 0,

	Ruby = 1,

	Sapphire = 2,

	Emerald = 4,

	Amethyst = 8,

	Amber = 16,

	Onyx = 32,

	All = Ruby | Sapphire | Emerald | Amethyst | Amber | Onyx,
}
public enum EHeightPlace
{
	Top = 0,
	Center,
	Bottom
}
public enum EHelperAttribute
{
	Damage = 0,           /* damageMagic, damageMelee and damageRange combined */
	Toughness = 10        /* defensePhysical and defenseMagical combined */
}
public enum EInventoryType
{
	Equipment = 0,
	Backpack = 1,
	Drops = 2,
	PrivateBank = 3
}
public enum EItemRarity
{
	Junk = 0,
	Common = 1,
	Magic = 2,
	Rare = 3,
	Special = 4,
	Legendary = 5,
	Epic = 6,
	Artifact = 7,
}
public enum EMinimapIcon
{
	None = 0,

	Passage = 1,

	Dungeon = 2,

	Teleporter = 3,

	Tree = 4,

	OreVein = 5,

	Plant = 6,

	CraftingTable = 7,
}
public enum EMobStage
{
	Normal = 0,
	Veteran,
	Elite,
	Legendary
}
public enum ENPCBehaviour
{
	Stationary = 0,
	Roaming,
	Patrol
}
public enum EOffhandType
{
	None = 0,

	Shield = 1,

	Quiver = 2,

	LuckyCharm = 3,
}
public enum EPlayerClass
{
	None = 0,

	Knight = 1,

	Archer = 2,

	Mage = 3,
}
public enum EPlayerSpecies
{
	Human = 0
}
public enum EProfession
{
	None = 0,

	Chef = 1,

	Alchemist = 2,

	BuilderGeneric = 3,

	BuilderWeapon = 4,

	BuilderArmor = 5,

	BuilderTrinket = 6,
}
/// <summary>
/// Each combination is a union of stage bits: All is 15, AllExceptAdditionalStage is 11 (1+2+8),
/// BaseCraftingAdditionalStages 7, BaseAdditionalStages 5 and BaseCraftingStages 3.
/// </summary>
[System.Flags]
public enum EResourceCategory
{
	None = 0,

	BaseStage = 1,

	CraftingStage = 2,

	AdditionalStage = 4,

	RefinedStage = 8,

	All = BaseStage | CraftingStage | AdditionalStage | RefinedStage,

	AllExceptAdditionalStage = BaseStage | CraftingStage | RefinedStage,

	BaseCraftingAdditionalStages = BaseStage | CraftingStage | AdditionalStage,

	BaseAdditionalStages = BaseStage | AdditionalStage,

	BaseCraftingStages = BaseStage | CraftingStage
}
[System.Flags]
public enum EResourceType
{
	None = 0,

	Fabric = 1,

	Leather = 2,

	Metal = 4,

	Wood = 8,

	All = Fabric | Leather | Metal | Wood
}
public enum ERoomConditions
{
	Init = 0,

	Mob_Die = 20,

	Mob_Aggro = 21
}
public enum EServerRank
{
	User = 0,
	Supporter,
	Streamer,
	Moderator,
	Gamemaster,
	Owner,
	Server,
	Developer
}
/// <summary>
/// Blocks of ten hold three trees each, at 1 to 3, 11 to 13 and 21 to 23.
/// </summary>
public enum ESkilltree
{
	None = 0,

	Paladin = 1,
	Knight2 = 2,
	Knight3 = 3,

	Hunter = 11,
	Archer2 = 12,
	Archer3 = 13,

	Wizard = 21,
	Mage2 = 22,
	Mage3 = 23,
}
public enum ESpeciesGender
{
	Male = 0,
	Female
}
/// <summary>
/// No member after Level has an explicit value, so each takes the next number in order: DamageMelee
/// is 7, Life 14 and Luck 33; inserting or reordering members changes every later value.
/// </summary>
public enum EStatType
{
	//other
	Level = 0,
	Strength,
	Constitution,
	Dexterity,
	Precision,
	Intelligence,
	Armorfactor,
	//damage
	DamageMelee,
	DamageRange,
	DamageMagic,
	//defense
	DefensePhysical,
	DefenseMagical,
	//extra
	CritChance,
	CritDamage,

	//VITALS
	Life,
	Stamina,
	Mana,
	Adrenaline,
	Focus,

	LifeReg,
	StaminaReg,
	ManaReg,
	AdrenalineReg,
	FocusReg,

	Evade,
	Parry,
	Block,

	BlockValue,

	Cooldown,

	Movespeed,
	Attackspeed,
	EXPBonus,
	GoldBonus,
	Luck
}
/// <summary>
/// The vitals are numbered in a different order from the vital members of EStatType (here Mana is
/// 4, after Focus), so one cannot be turned into the other by adding an offset.
/// </summary>
public enum EVitalType
{
	Health = 0,
	Stamina = 1,
	Adrenaline = 2,
	Focus = 3,
	Mana = 4,
}
public enum EWeaponType
{
	None = 0,

	Sword = 1,

	Bow = 2,

	Scepter = 3,

	Body = 15
}
