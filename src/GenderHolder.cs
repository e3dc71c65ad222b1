/*
 * Stores a species gender value as a serialized field on a GameObject.
 */
using UnityEngine;

public class GenderHolder : MonoBehaviour
{
    public ESpeciesGender SpeciesGender;
}
