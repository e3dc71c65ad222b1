/*
 * Marks a world resource spawn point with a gizmo: a sphere raised half a unit and a smaller
 * sphere toward the Y-rotation facing.
 */
using UnityEngine;

public class POIWorldResourceSpawn : MonoBehaviour {
	public EWorldResourceType ResourceType;
	[Range(0, 1)] public float SpawnChance = 1f;
	[Range(1, 50)] public int MinLevel = 1;
	[Range(1, 50)] public int MaxLevel = 50;


	private void OnDrawGizmos()
	{
		// Positions below are given in world space.
		Gizmos.matrix = Matrix4x4.identity;
		Vector3 vecDir = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward;
		Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f, 0), 0.5f);
		Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f, 0) + (vecDir * 0.5f), 0.2f);
	}
}
