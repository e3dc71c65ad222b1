/*
 * Holds the game's shared tuning values in a class with only const and static members. These cover
 * asset path prefixes, settings keys, entity tags, and numbers for spawning, AI, players, stats,
 * skills, drops, gold, scenes, the voxel engine, networking, biomes and world resources. Most
 * entries are const and fixed at compile time. Two feature flags, the forced seed and the colors
 * are static fields that code may change at runtime. PLAYER_DEFAULT_SKILLS is a static readonly
 * array built from the Evade skill id. Several values are derived from others, such as the squared
 * distances and the spawn window, so changing a base value moves them too.
 */
using UnityEngine;

public class CGlobals {

	public const int SOUND_CHANNEL = 16;
	/// <summary>
	/// Unlike the consts, these two flags are static fields and can be changed at runtime; a const
	/// is copied into the code that reads it when that code is compiled.
	/// </summary>
	public static bool SWITCHING_EFFECT = true;
	public static bool PLAYER_DURABILITY_SYSTEM = true;



	public const string GAME_VERSION = "1.1.1";

	public const string GAME_NAME = "Dungeons of Tal'Doria";
	public const string GAME_DESCRIPTION =
			"todo description";




	/// <summary>
	/// A bare file name with no directory part.
	/// </summary>
	public const string SAVE_CHARACTER_DATABASE = "localcharacters.dat";

	public const string URL_HOMEPAGE = "http://www.gamestudio.example/";
	public const string URL_DISCORD = "http://discord.gg/example";
	public const string URL_STEAMGROUP = "http://steamcommunity.com/groups/ExampleStudio";
	public const string URL_FACEBOOK = "https://www.facebook.com/examplestudio/";
	public const string URL_TWITTER = "https://twitter.com/ExampleStudio";
	public const string URL_YOUTUBE = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID";
	public const string URL_GOOGLEPLUS = "https://plus.google.com/u/0/000000000000000000000";




	/*
	 * Resource paths
	 */
	public const string ASSET_AUDIO_BGM = "Audio/BGM_";
	/// <summary>
	/// These prefixes end in a slash or an underscore, so an asset name can be appended straight
	/// after them.
	/// </summary>
	public const string ASSET_AUDIO_SE = "Audio/SE_";
	public const string ASSET_DATA = "Data/";
	public const string ASSET_DEBUG = "Debug/";
	public const string ASSET_PREFAB_EFFECTS = "Prefab/Effects/";
	public const string ASSET_PREFAB_ITEMS = "Prefab/Items/";
	public const string ASSET_PREFAB_ENTITIES = "Prefab/Entities/";
	public const string ASSET_PREFAB_NPCS = "Prefab/NPCs/";
	public const string ASSET_PREFAB_OBJECTS = "Prefab/Objects/";
	public const string ASSET_PREFAB_PLAYERS = "Prefab/Players/";
	public const string ASSET_PREFAB_BIOMES_DUNGEON = "Prefab/Biomes/Dungeon/";
	public const string ASSET_PREFAB_BIOMES_OVERWORLD = "Prefab/Biomes/Overworld/";
	public const string ASSET_PREFAB_UI = "Prefab/UI/";
	public const string ASSET_PREFAB_UI_TOOLTIP = "Prefab/UI/Tooltip/";
	public const string ASSET_PREFAB_UI_MAP = "Prefab/UI/Map/";
	public const string ASSET_ICONS = "Icons/Generic/";
	public const string ASSET_ICONS_ITEMS = "Icons/Items/";
	public const string ASSET_ICONS_EQUIPMENT = "Icons/Equipment/";
	public const string ASSET_PREFAB_ICONS_SKILLS = "Icons/Skills/";


	/*
	 * PlayerPrefs
	 */
	public const string PREF_SOUND = "SoundVolume";
	/// <summary>
	/// If these are used as PlayerPrefs keys, renaming one leaves any value saved under the old
	/// string unread.
	/// </summary>
	public const string PREF_MUSIC = "MusicVolume";


	/*
	 * Entity tags
	 */
	public const string ENTITYTAG_WORLD_OBJECT = "Obj";
	/// <summary>
	/// Tags are short codes of three or four characters.
	/// </summary>
	public const string ENTITYTAG_LIVING = "Liv";
	public const string ENTITYTAG_PLAYER = "Ply";
	public const string ENTITYTAG_NPC = "Npc";
	public const string ENTITYTAG_MOB = "Mob";
	public const string ENTITYTAG_WORLD_OBJECT_TELEPORTER = "WTp";
	/// <summary>
	/// WTp is a prefix of WTpS, so a check by prefix would match both teleporter tags.
	/// </summary>
	public const string ENTITYTAG_WORLD_OBJECT_TELEPORTER_STONE = "WTpS";

	/*
	 * Mobs related
	 */

	public const float	DB_MOB_AGGRO_BASE_RANGE = 8f;					// distance range where mobs detects players
	public const float	DB_MOB_AGGRO_RANGE_EXTERIOR_MOD = 0f;		// no need to change that
	public const float	DB_MOB_AGGRO_RANGE_INTERIOR_MOD = 2f;		// a bit less here

	/*
	 * Player related
	 */


	// time in seconds players get disconnected in a fight (siwtch to single player)
	public const float TIME_UNTIL_AFTERFIGHT = 10f;

	// automatic game save interval time
	public const float TIME_UNTIL_GAMESAVE_SERVER = 300f;
	public const float TIME_UNTIL_GAMESAVE_CLIENT = 60f; // not used yet

	// time to respawn after death
	public const float TIME_UNTIL_RESPAWN = 1f; 
	public const float TIME_UNTIL_DUNGEON_UNLOAD = 60f;
	public const float TIME_UNTIL_BIOME_UNLOAD = 120f;
	/// <summary>
	/// The three unload delays rise from 60 to 120 to 300.
	/// </summary>
	public const float TIME_UNTIL_DROP_UNLOAD = 300f;

	// time until interaction impacts (creation, destroying, harvesting, axing, whatever..)
	public const float TIME_INTERACTION_DURATION = .1f;


	// positon within boundaries
	public const float TIME_CHUNKMANAGER_POSITIONREFRESH = .5f;


	// time in seconds after a window with inventory etc gets closed if player goes too far away
	public const float TIME_UNTIL_WINDOWMANAGER_RANGE_CHECK = 1f;

	// time until shop refresh over time 
	public const float TIME_UNTIL_SHOP_REFRESH = 900f;

	// spawn system
	public const float SPAWNSYSTEM_SPAWN_INTERVAL = 3f;
	public const float SPAWNSYSTEM_DESPAWN_INTERVAL = 3f;

	public const int SPAWNSYSTEM_SPAWN_TRIES_PER_AREA = 2;

	public const float SPAWNSYSTEM_DESPAWN_DISTANCE = 50f;
	/// <summary>
	/// Squared form of the despawn distance, 50 * 50 = 2500, derived so it follows any change to
	/// the base value and can be compared with a squared distance without a square root.
	/// </summary>
	public const float SPAWNSYSTEM_DESPAWN_DISTANCE_SQUARED = SPAWNSYSTEM_DESPAWN_DISTANCE*SPAWNSYSTEM_DESPAWN_DISTANCE;
	/// <summary>
	/// MIN refers to MAX declared below, which C# allows for constants: MAX = 50 * 4 / 5 = 40 and
	/// MIN = 40 * 5 / 8 = 25, so the window from 25 to 40 stays under the despawn distance of 50.
	/// </summary>
	public const float SPAWNSYSTEM_SPAWN_DISTANCE_MIN = SPAWNSYSTEM_SPAWN_DISTANCE_MAX * 5f / 8f;
	public const float SPAWNSYSTEM_SPAWN_DISTANCE_MAX = SPAWNSYSTEM_DESPAWN_DISTANCE * 4f / 5f;

	public const float SPAWNSYSTEM_MIN_DISTANCE_TO_PLAYER = 15f;
    /// <summary>
    /// Squared minimum player distance: 15 * 15 = 225.
    /// </summary>
    public const float SPAWNSYSTEM_MIN_DISTANCE_TO_PLAYER_SQUARED = SPAWNSYSTEM_MIN_DISTANCE_TO_PLAYER * SPAWNSYSTEM_MIN_DISTANCE_TO_PLAYER;
	/// <summary>
	/// Twice the despawn distance, 50 * 2 = 100, squared on the next line to 10000.
	/// </summary>
	public const float SPAWNSYSTEM_SOLOPLAYER_DISTANCE = SPAWNSYSTEM_DESPAWN_DISTANCE * 2;
	public const float SPAWNSYSTEM_SOLOPLAYER_DISTANCE_SQUARED = SPAWNSYSTEM_SOLOPLAYER_DISTANCE * SPAWNSYSTEM_SOLOPLAYER_DISTANCE;

	public const int SPAWNSYSTEM_MAX_MOBGROUPS_AT_LEAST = 3;
	public const int SPAWNSYSTEM_MAX_MOBGROUPS_PER_PLAYER_PER_AREA = 3;

	/// <summary>
	/// A factor of 1.2, that is 20 percent above 1.
	/// </summary>
	public const float SPAWNSYSTEM_NIGHT_FACTOR = 1.2f;

	/// <summary>
	/// As a fraction, 0.004 is 0.4 percent, or one in 250.
	/// </summary>
	public const float SPAWNSYSTEM_CHANCE_TREASUREGNOME = 0.004f;

	public const float DUNGEON_MOB_SPAWN_CHANCE = .1f;		// 10% chance for a mob to spawn in a poi



	public const float MOBDB_LIFE_BASE = 25;
	public const float MOBDB_LIFE_FACTOR = 8f;
	/// <summary>
	/// The XP reward values are uint and cannot hold negatives, while the mob life values above are
	/// floats.
	/// </summary>
	public const uint MOBDB_XP_REWARD_ADD = 20;
	public const uint MOBDB_XP_REWARD_FACTOR = 12;

	// AI
	public const float AI_THINK_DISTANCE = 40;

	public const float AI_MAX_FOLLOW_DISTANCE = 10f;
	public const float AI_DEAGGRO_TIME = 0.1f;
	public const float AI_ANTIOVERLAPPING_FACTOR = 0.2f;
	public const float AI_ROAMING_TICK_VARIANCE = 0.2f;

	public const float AI_TIME_UNTIL_CHANGE_TARGET = 1f;
	public const float AI_FOLLOW_ATLEAST_TIME = 5f;

	public const float AI_AGGRO_TIME = 0.2f;
	public const float AI_AGGRO_FIRST_CONTACT = 2f;
	public const float AI_AGGRO_TRANSFER_FROM_FRIENDS = 0.25f;
	/// <summary>
	/// The damage factor is five times the heal factor, 5 against 1.
	/// </summary>
	public const float AI_AGGRO_FACTOR_DAMAGE = 5f;
	public const float AI_AGGRO_FACTOR_HEAL = 1f; 
	public const float AI_AGGRO_FACTOR_AGGRO_DISTANCE = 0.5f; // aggro distance factor -  activates transfering aggro from another target
	public const float AI_AGGRO_FACTOR_DEAGGRO_DISTANCE = 0.1f;	// above this => deaggro
	public const float AI_AGGRO_FACTOR_ATTACK_NULLDAMAGE = 0.1f;

	public const float AI_ATTACK_DURATION = 0.3f;
	public const float AI_TREASUREGNOM_DURATION = 30f;

	// player

	public static readonly string[] PLAYER_DEFAULT_SKILLS = new string[] {
		SKILL_NAMES_EVADE
	};

	/// <summary>
	/// The level cap and the level used for calculations are separate constants, both 50 as ushort,
	/// so raising one leaves the other unchanged.
	/// </summary>
	public const ushort PLAYER_MAX_LEVEL = 50;
	public const ushort PLAYER_MAX_LEVEL_FOR_CALCUATIONS = 50;
	public const int PLAYER_LEVEL_XP_FACTOR = 100;
    /// <summary>
    /// Signed int, since the value is negative.
    /// </summary>
    public const int PLAYER_LEVEL_XP_ADD = -100;
	public const float PLAYER_XP_MAXFACTOR = 3f;
	/// <summary>
	/// Begins at level 40, ten levels below the cap of 50.
	/// </summary>
	public const int PLAYER_LEVEL_HALFLEVEL_BEGIN = 40;

	public const float PLAYER_AIM_DISTANCE = 20f;

	/// <summary>
	/// A fraction: 0.1 is ten percent.
	/// </summary>
	public const float PLAYER_DURABILITY_LOSS_ON_DEATH = 0.1f;

	/// <summary>
	/// Both slot counts are bytes, which limits them to 255; the start value 40 is half the maximum
	/// 80.
	/// </summary>
	public const byte PLAYER_START_BACKPACK_SLOTS = 40;
	public const byte PLAYER_MAX_BACKPACK_SLOTS = 80;

	public const float PLAYER_MINIMAP_MAX_DISTANCE = 40f;
	/// <summary>
	/// Squared minimap distance: 40 * 40 = 1600.
	/// </summary>
	public const float PLAYER_MINIMAP_MAX_DISTANCE_SQUARED = PLAYER_MINIMAP_MAX_DISTANCE*PLAYER_MINIMAP_MAX_DISTANCE;

	// hair, DO NOT ADD NEW HAIRS IN BETWEEN !!! ADD NEW ONES TO THE END
	public const int PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANM = 7;
	public const int PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANF = 10;


	// ui
	public const int  UI_ACTION_BAR_SLOTS = 12;


	// STATS & LUCK
	public const float STAT_BASE_STAT_MULTIPLIER = 5f;
	public const float STAT_DEFENSE_PHYSICAL_FACTOR = 150f;
	public const float STAT_DEFENSE_MAGICAL_FACTOR = 150f;
	public const float STAT_LUCK_MULTIPLIER = 4f;
	public const float STAT_LUCK_FACTOR = 1000f;
	/// <summary>
	/// As a fraction, 0.7 caps the luck chance at 70 percent.
	/// </summary>
	public const float STAT_LUCK_MAXCHANCE = .7f;
	public const float STAT_ADRENALINE_PER_ATTACK = 3f;
	public const float STAT_ADRENALINE_PER_HIT = 1f;
	public const float STAT_ADRENALINE_FADEOFF = 5f;


	/*
	 * Skill related
	 */

	public const ushort SKILL_MAX_LEVEL = 50;
	public const byte SKILL_MAX_POWERCRYSTALS = 5;

	public const int SKILL_NEEDED_XP_BASE = 50;
	public const int SKILL_NEEDED_XP_FACTOR = 5;
	/// <summary>
	/// With a value of 0, interruption never triggers if this is used as a probability.
	/// </summary>
	public const float SKILL_INTERRUPTION_CHANCE = 0f;

	// skill names
	public const string SKILL_NAMES_EVADE = "Evade";

	// movespecific
	public const string SKILL_NAMES_KNIGHT_MOVE = "KMove";
	public const string SKILL_NAMES_ARCHER_MOVE = "AMove";
	public const string SKILL_NAMES_MAGE_MOVE = "MMove";

	// paladin
	public const string SKILL_NAMES_PALADIN_0 = "Pal0";
	/// <summary>
	/// Each class has five ids numbered 0 to 4, built from a short prefix and the index.
	/// </summary>
	public const string SKILL_NAMES_PALADIN_1 = "Pal1";
	public const string SKILL_NAMES_PALADIN_2 = "Pal2";
	public const string SKILL_NAMES_PALADIN_3 = "Pal3";
	public const string SKILL_NAMES_PALADIN_4 = "Pal4";

	// hunter
	public const string SKILL_NAMES_HUNTER_0 = "Hnt0";
	public const string SKILL_NAMES_HUNTER_1 = "Hnt1";
	public const string SKILL_NAMES_HUNTER_2 = "Hnt2";
	public const string SKILL_NAMES_HUNTER_3 = "Hnt3";
	public const string SKILL_NAMES_HUNTER_4 = "Hnt4";

	// wizard
	public const string SKILL_NAMES_WIZARD_0 = "Wiz0";
	public const string SKILL_NAMES_WIZARD_1 = "Wiz1";
	public const string SKILL_NAMES_WIZARD_2 = "Wiz2";
	public const string SKILL_NAMES_WIZARD_3 = "Wiz3";
	public const string SKILL_NAMES_WIZARD_4 = "Wiz4";



	// WindowManager
	public const float WINDOWMANAGER_RESET_DISTANCE = 2f;


	// Color variables
	public static Color COLOR_DAMAGE_GOTHIT = Color.red;
	/// <summary>
	/// Static Color fields are set by the type's static initialization, so CUtils.HexToColor runs
	/// then, before any of these fields is read.
	/// </summary>
	public static Color COLOR_DAMAGE_GOTHIT_CRIT = CUtils.HexToColor("8A3700");
	/// <summary>
	/// Unity's Color multiplication scales all four channels, alpha included: white * 0.9 gives
	/// (0.9, 0.9, 0.9, 0.9).
	/// </summary>
	public static Color COLOR_DAMAGE_HIT = Color.white * 0.9f;
	public static Color COLOR_DAMAGE_HIT_CRIT = Color.yellow * 0.9f;
	public static Color COLOR_GOTHEALED = Color.green;
	public static Color COLOR_FRIENDLY_LIVING = Color.white;
	/// <summary>
	/// Likewise red * 0.8 gives (0.8, 0, 0, 0.8).
	/// </summary>
	public static Color COLOR_FOE_LIVING = Color.red * .8f;



	// drop related
	public const float DROP_RADIUS_FOR_GENERATION = 100f;
	public const float DROP_FALL_TIME = 1f;
	public const float DROP_RADIUS_FROM_SPAWN = 2f;
	public const float DROP_COLLECT_RADIUS = 5f;

	/// <summary>
	/// GOLD_DROP and GOLD_EQ each come as base, factor, power factor and level add, and both bases
	/// are negative.
	/// </summary>
	public const float GOLD_DROP_BASE = -28f;
	public const float GOLD_DROP_FACTOR = 1.5f;
	public const float GOLD_DROP_POWFACTOR = 1.05f;
	public const float GOLD_DROP_LEVEL_ADD = 60f;

	public const float GOLD_EQ_BASE = -770f;
	public const float GOLD_EQ_FACTOR = 10f;
	public const float GOLD_EQ_POWFACTOR = 1.075f;
	public const float GOLD_EQ_LEVEL_ADD = 60f;

	public const float GOLD_EQ_BUY_FACTOR = 1f;
	/// <summary>
	/// The sell factor 0.2 is one fifth of the buy factor 1.
	/// </summary>
	public const float GOLD_EQ_SELL_FACTOR = .2f;

	public const float GOLD_TELEPORTER_COST_PER_M = .1f;


	// scenes
	public const string SCENE_CHARACTER_CREATION = "CharacterCreation";
	/// <summary>
	/// These strings name scenes; if scenes are loaded by name, each must match a scene's name
	/// exactly.
	/// </summary>
	public const string SCENE_CHARACTER_SCREEN = "CharacterChoice";
	public const string SCENE_MENU_MAIN = "MainMenu";
	public const string SCENE_LOADING = "LoadingScreen";
	public const string SCENE_INGAME = "Ingame";
	public const string SCENE_INGAME_MENU = "IngameMenu";

	//VOXEL ENGINE
	public const string VOXELENGINE_BLOCKS_PATH = "Assets/Prefabs/Blocks/";

	public const int VOXELENGINE_HEIGHT_RANGE = 2; //chunks
	public const int VOXELENGINE_CHUNK_SPAWN_DISTANCE = 5; //chunks
	public const int VOXELENGINE_CHUNK_SIDE_LENGTH = 16; //cubes
	public const int VOXELENGINE_CHUNK_DESPAWN_DISTANCE = 2; //chunks

	/// <summary>
	/// 0.03125 is exactly 1/32, a power of two and so exact in float.
	/// </summary>
	public const float VOXELENGINE_TEXTURE_UNIT = .03125f;
	public const int VOXELENGINE_TEXTURE_PADDING = 0; //pixels

	/// <summary>
	/// Frame targets of 35, 20 and 25, one for each case named.
	/// </summary>
	public const int VOXELENGINE_TARGET_FPS = 35;
	public const int VOXELENGINE_TARGET_FPS_SERVER = 20;
	public const int VOXELENGINE_TARGET_FPS_WHENSAVING = 25;

	/// <summary>
	/// Up to 50 chunks may be requested at once, while NETWORK_MAX_CHUNKS_PER_REQUEST further down
	/// is 25, half of that.
	/// </summary>
	public const int VOXELENGINE_MAX_CHUNK_DATA_REQUEST = 50; //how many chunks can be requested at once

	/// <summary>
	/// As a const bool, any branch on it is fixed when the code is compiled.
	/// </summary>
	public const bool VOXELENGINE_SAVE_VOXEL_DATA = true;
	public const float VOXELENGINE_CHUNK_TIMEOUT = 10f; //in seconds
	public const float VOXELENGINE_REQUEST_TIMEOUT = 3f;

	// optimization mod
	public const int VOXELENGINE_MAX_CHUNK_SAVES = 10;
	public const int VOXELENGINE_MAX_CHUNK_GENERATIONS = 2;
	public const int VOXELENGINE_MAX_CHUNK_DESTROYS = 4;
	/// <summary>
	/// Static and mutable like the two flags at the top of the class.
	/// </summary>
	public static int VOXELENGINE_FORCED_SEED = 0;




	//NETWORKING
	public const float NETWORK_MAX_UPDATE_RANGE = 30.0f;
	public const float NETWORK_SCOPING_UPDATE_INTERVAL = 1.0f;
	public const float NETWORK_SCOPING_DISTANCE_LIVINGS = 50f;
	public const float NETWORK_SCOPING_DISTANCE_OBJECTS = 70f;
	/// <summary>
	/// Squared scoping distances: 50 * 50 = 2500 for livings and 70 * 70 = 4900 for objects.
	/// </summary>
	public const float NETWORK_SCOPING_DISTANCE_LIVINGS_SQUARED = NETWORK_SCOPING_DISTANCE_LIVINGS*NETWORK_SCOPING_DISTANCE_LIVINGS;
	public const float NETWORK_SCOPING_DISTANCE_OBJECTS_SQUARED = NETWORK_SCOPING_DISTANCE_OBJECTS*NETWORK_SCOPING_DISTANCE_OBJECTS;

	public const int NETWORK_MAX_CHUNKS_PER_REQUEST = 25;



	public const float NETWORK_REQUEST_TIME = 0.2f;
	public const int NETWORK_INTERACT_FRAMES = 60;



	public const int NETWORK_MAX_PLAYERS = 4;

	public const int NETWORK_STREAMCHUNKING = 600; //bytes 600


	// networking
	public const int NETWORK_INVITE_CODE_LENGTH = 6;




	//BIOMES

	public const EBiomes BIOMES_START_BIOME = EBiomes.Middleages;
	/// <summary>
	/// An enum value can be a const.
	/// </summary>
	public const float BIOMES_CHUNK_BLOCK_SIZE = .75f;
	public const int BIOME_DISTANCE_LEVEL_FACTOR = 2;
	/// <summary>
	/// 32 chunks per side gives 32 * 32 = 1024 chunks for each level.
	/// </summary>
	public const int BIOMES_CHUNKS_PER_SIDE = 32; //for each level

	//WALLS
	public const float BIOMES_OUTER_WALL_FADEOFF = 7.5f;

	public const float BIOMES_WALL_THICKNESS = 2.25f;
	public const ushort BIOMES_WALLDISTANCEFACTOR_THICKNESS = 3;
	public const ushort BIOMES_WALLDISTANCEFACTOR_FADEOFF = 5;

	public const float BIOMES_WALL_HEIGHT = 26f;

	public const int BIOMES_MAX_PREFABS = 256;
	public const int BIOMES_RASTER_SIZE = 2;
	public const int BIOMES_POI_FADING = 10;

	/// <summary>
	/// Level thresholds rise 5, 9, 15 in this order.
	/// </summary>
	public const ushort BIOMES_LEVEL_WEAKMONSTERS = 5;
	public const ushort BIOMES_LEVEL_NORMALMONSTERS = 9;
	public const ushort BIOMES_LEVEL_EASYGROUPMONSTERS = 15;

	public const float BIOMES_GENERATOR_UPDATE_INTERVAL = 10f; //s

	public const float BIOMES_TIME_TO_UNLOAD_CACHE_GROUP = 15f; //s
	/// <summary>
	/// At most 5 cache groups unload per frame, after the 15 seconds on the line above.
	/// </summary>
	public const int BIOMES_CACHE_GROUP_UNLOAD_PER_FRAME = 5;


	// overall biomes

	public const float BIOMES_TELEPORTER_CHANCE = .2875f; // ~3 per biome
	public const float DUNGEON_HEIGHTLAYER = -1000f;


	// world resources
	public const float WORLDRESOURCES_CHANCE_FOR_RICH = 0.02f;
	/// <summary>
	/// Drops range from 3 to 4.
	/// </summary>
	public const int WORLDRESOURCES_MIN_DROPS = 3;
	public const int WORLDRESOURCES_MAX_DROPS = 4;
	/// <summary>
	/// Amount modifiers are signed: +1 for ore, 0 for logs and -2 for gems.
	/// </summary>
	public const int WORLDRESOURCES_AMOUNTMODIFIER_ORE = 1;
	public const int WORLDRESOURCES_AMOUNTMODIFIER_LOG = 0;
	public const int WORLDRESOURCES_AMOUNTMODIFIER_GEM = -2;
}
