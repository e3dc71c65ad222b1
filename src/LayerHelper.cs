/*
 * Builds the shared layer masks once, from layer names, when the class is first used. The fields
 * stay assignable, so a reassignment affects every user.
 */
using UnityEngine;

public static class LayerHelper
{
	/// <summary>
	/// A layer index, not a bit mask like the other fields.
	/// </summary>
	public static int WorldLayer = LayerMask.NameToLayer("World");
	public static LayerMask OnlyWorld = LayerMask.GetMask("World","HiddenWorld");
	public static LayerMask AllWorldColliders = LayerMask.GetMask("World","HiddenWorld","Objects","SmallObjects","BigObjects");
	public static LayerMask WorldObjectsAndStuff = LayerMask.GetMask("Objects","SmallObjects","BigObjects");
	public static LayerMask AllLOSBlocker = LayerMask.GetMask("World","HiddenWorld","Objects","SmallObjects","BigObjects", "Entities","Player");
	public static LayerMask AttackColliders = LayerMask.GetMask("World","HiddenWorld","BigObjects");
	public static LayerMask OnlyEntities = LayerMask.GetMask("Entities","Player");
	/// <summary>
	/// LayerMask is a struct, so this copies the value AllWorldColliders had at initialization.
	/// </summary>
	public static LayerMask CameraCollision = AllWorldColliders;
	public static LayerMask CameraTarget = LayerMask.GetMask("World","HiddenWorld","Objects","SmallObjects","BigObjects","Entities","Player");
	public static LayerMask CraftingTable = LayerMask.GetMask("CraftingTable");
}
