/*
 * Starts a debug host session for a fixed human knight built from the inspector colours and hair
 * type. Once that session's character has a player, it equips the player with the named test item
 * for each slot whose Show flag is set. Start begins the session, and Update polls every frame
 * until the player exists; m_Init makes the equipping pass run only once.
 */
using UnityEngine;

public class CharacterTest : MonoBehaviour {
	public Color HairColor = CUtils.HexToColor("AB6104");
	public Color Skin1Color = CUtils.HexToColor("FCD8A8");
	public Color Skin2Color = CUtils.HexToColor("F2B8D3");
	public Color EyeColor = CUtils.HexToColor("0000A8");
	public int HairType = 0;

	
	public bool ShowHead;
	public string EquipHead;
	public bool ShowChest;
	public string EquipChest;
	public bool ShowHand;
	public string EquipHand;
	public bool ShowMainHand;
	public string EquipMainHand;
	public bool ShowBelt;
	public string EquipBelt;
	public bool ShowFeet;
	public string EquipFeet;

	/// <summary>
	/// Set after the one equip pass so that later frames return at once.
	/// </summary>
	private bool m_Init;
	private void Start() {
		DBCharacter character = new DBCharacter(new CharacterCustomizationToken("Test Char", ESpeciesGender.Male , HairColor, Skin1Color ,Skin2Color ,EyeColor, HairType, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false);
		GameVars.Session.HostDebugSession(character, "debug", "debug");
	}

	private void Update() {
		// The player may not exist yet in the first frames after hosting, so keep polling until it
		// does.
		if (m_Init || GameVars.Session.MyCharacter == null || GameVars.Session.MyCharacter.MyPlayer  == null) {
			return;
		}
		m_Init = true;
		Player player = GameVars.Session.MyCharacter.MyPlayer;
		if (ShowHead && !string.IsNullOrEmpty(EquipHead)) {
			ItemEquipment head = new ItemEquipment(EquipHead,0,0,1, EItemRarity.Common,EEquipmentSlot.Head);
			player.Equipment.addEquipment(head);
		}
		if (ShowChest && !string.IsNullOrEmpty(EquipChest))
		{
			ItemEquipment item = new ItemEquipment(EquipChest, 0,0,1, EItemRarity.Common,EEquipmentSlot.Chest);
			player.Equipment.addEquipment(item);
		}
		if (ShowHand && !string.IsNullOrEmpty(EquipHand))
		{
			ItemEquipment item = new ItemEquipment(EquipHand, 0,0,1, EItemRarity.Common,EEquipmentSlot.Hand);
			player.Equipment.addEquipment(item);
		}
		if (ShowMainHand && !string.IsNullOrEmpty(EquipMainHand))
		{
			// The weapon type is picked by a substring of the item name, and Bow is checked last.
			// A name containing both "Scepter" and "Bow" becomes a bow; any other name stays a
			// sword.
			EWeaponType weaponType = EWeaponType.Sword;
			if (EquipMainHand.IndexOf("Scepter") >= 0) {
				weaponType = EWeaponType.Scepter;
			}
			if (EquipMainHand.IndexOf("Bow") >= 0) {
				weaponType = EWeaponType.Bow;
			}
			ItemWeapon item = new ItemWeapon(EquipMainHand, 0,0,1, 0, EItemRarity.Common,weaponType, EDamageType.Physical, null,ItemWeapon.EItemAttackStat.Melee, 2.0f);
			player.Equipment.addEquipment(item);
		}
		if (ShowBelt && !string.IsNullOrEmpty(EquipBelt))
		{
			ItemEquipment item = new ItemEquipment(EquipBelt, 0,0,1, EItemRarity.Common,EEquipmentSlot.Belt);
			player.Equipment.addEquipment(item);
		}
		if (ShowFeet && !string.IsNullOrEmpty(EquipFeet))
		{
			ItemEquipment item = new ItemEquipment(EquipFeet, 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Feet);
			player.Equipment.addEquipment(item);
		}
	}

}
