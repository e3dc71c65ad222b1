using UnityEngine;

public class POINPCSpawn : MonoBehaviour {

	public ENPCBehaviour Type = ENPCBehaviour.Stationary; //NPC Behaviour
	
	/// <summary>
	/// Numbers are grouped by tens: 0–1 classless, 1x traders, 2x merchant NPCs, 3x masters with a
	/// trade id. The gaps leave room for new entries in each group.
	/// </summary>
	public enum ENPCClass {
		//Classless
		Default = 0,
		Guard = 1,
		//Traders with different Layouts
		TravelingMerchant =		10,
		Merchant =				11,
		SmallTravelingMerchant=	12,
		BarMerchant =			13,
		//Merchant with NPC type
		Alchemist =				21,
		Weaponcreator =			22,
		Armorcreator =			23,
		Chef =					24,
		Tailor =				25,
		Vault =					26,
		Joker =					27,
		//MerchantNPC with special TradeID
		MasterSmith =			31,
		MasterCarpenter =		32,
		MasterTailor =			33,
		MasterTanner =			34,
		MasterAlchemist =		35,
	}
	public ENPCClass NPCType = ENPCClass.Default;

	public EMobStage Stage = EMobStage.Normal; //Level of NPC
	[Range(0, 10)]
	public float Difficulty; //Set this to, e.g. 2.5 to spawn this NPC only for areas under difficulty 2.5
	public bool RepeatTextLines = false;  //Set this true to Repeat the last line (when talked to an npc). e.g. it will then say 20 times "Hello."
	[Multiline]
	public string NPCName = string.Empty;  //name of the npc (for showing), if empty mob ('NPC')-name from db is used
	public string DBMobID = string.Empty;  //Database id, e.g. Worker01
	public string UniqueNPCID = string.Empty; //Set this if it should not randomly spawn, but spawn only at a specific room
	public bool Invulnerable = true; //npc is invulnerable   
	[Range(0, 1f)]
	public float SpawnChance = 1; //Chance this NPC will spawn
	[Multiline]
	public string TextLines = string.Empty; //Text lines of npc (separated by linebreaks)
}
