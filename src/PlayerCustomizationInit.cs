/*
 * At Start, packs the inspector's appearance and class fields, with the fixed name "Name", into a
 * customization token. It hands the token to a PlayerCustomization on the same object and does
 * nothing when none is attached.
 */
using UnityEngine;

public class PlayerCustomizationInit : MonoBehaviour {

	public ESpeciesGender Gender;
	public EPlayerSpecies Species;
	public EPlayerClass PlayerClass;
	public ESkilltree SkillTree;

	public Color HairColor;
	public Color SkinColor1;
	public Color SkinColor2;
	public Color EyeColor;
	public int HairType;

	// Use this for initialization
	void Start () {
		CharacterCustomizationToken tok = new CharacterCustomizationToken("Name", Gender, HairColor, SkinColor1, SkinColor2, EyeColor, HairType,
			Species, PlayerClass, SkillTree);

		PlayerCustomization custom = GetComponent<PlayerCustomization>();
		if (custom != null) {
			custom.initCustomization(tok);
		}
	}
}
