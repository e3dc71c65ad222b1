/*
 * Editor marker for a chest spawn point holding its ID, type and chance, drawn as a box with a
 * sphere on its front.
 */
using System;
using UnityEngine;

public class POIChestSpawn : MonoBehaviour 
{
    public string UniqueChestID = string.Empty;
    public EChestType ChestType = EChestType.DefaultBronze;
    [Range(0, 1)]
    public float SpawnChance = 1;

    void OnDrawGizmos()
    {
        Vector3 volumes = new Vector3(1.2f, 0.77f, 0.77f);

        // Only yaw goes into the matrix, so the box stays upright; it is lifted half its height to
        // rest on the pivot.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up), Vector3.one);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(new Vector3(0, 0.5f * volumes.y, 0), volumes);

        // Reset because the sphere position below is computed directly in world space.
        Gizmos.matrix = Matrix4x4.identity;

        Vector3 fwd = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward;

        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f * volumes.y, 0) + fwd * 0.5f, 0.25f);
    }
}
