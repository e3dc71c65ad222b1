/*
 * Editor marker for a world resource spawn with its type, chance and level range.
 */
using UnityEngine;

public class RoomWorldResourceSpawn : MonoBehaviour
{
    public EWorldResourceType ResourceType;
    [Range(0, 1)]
    public float SpawnChance = 1;
    [Range(1, 50)]
    public int MinLevel = 1;
    [Range(1, 50)]
    public int MaxLevel = 50;

    void OnDrawGizmos()
    {
        Gizmos.matrix = Matrix4x4.identity;

        Vector3 fwd = Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward;

        // The large sphere marks the spot, and the small one ahead of it shows its yaw.
        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f, 0), 0.5f);

        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f, 0) + fwd * 0.5f, 0.2f);
    }
}
