/*
 * Stores a player species value as a serialized field on a GameObject.
 */
using UnityEngine;

public class SpeciesHolder : MonoBehaviour
{
    public EPlayerSpecies PlayerSpecies;
}
