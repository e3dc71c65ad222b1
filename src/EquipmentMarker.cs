/*
 * Unity component whose public fields hold an equipment slot, class, weapon type, offhand type and
 * an optional object.
 */
using UnityEngine;

public class EquipmentMarker : MonoBehaviour {
	public EEquipmentSlot VisualSlot;
	public EEquipmentClass EquipmentClass;
	public EWeaponType WeaponType;
	public EOffhandType OffhandType;
	public GameObject UnequippedObject = null;
}
