// Stand-in for the Melee Weapon Trail asset (MeleeWeaponTrail): keeps whether it emits; draws nothing.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
    public bool Emit;
}
