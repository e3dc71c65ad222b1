/*
 * Empty class that declares no fields, properties or methods.
 */
using UnityEngine;

public class ItemAbility
{
}
