/*
 * Editor marker for a breakable object spawn, holding its type, spawn chance and a one-shot
 * rotation toggle. The gizmo draws the type's hitbox from a fixed table of offsets and sizes,
 * turned by the object's yaw.
 */
using UnityEngine;

public class RoomBreakableSpawn : MonoBehaviour
{
    public EBreakableType Type;
    [Range(0, 1)]
    public float SpawnChance;
    public bool RandomizePosition;

    void OnDrawGizmos()
    {
        // Acts once per tick of the toggle: it clears itself and sets a random whole-degree Y
        // rotation, keeping the x angle.
        if (RandomizePosition)
        {
            RandomizePosition = false;
            transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x,
                            (int)Random.Range(0, 359), transform.localRotation.z);
        }

        #region Render Hitbox

        // Types without an entry below keep a unit cube centred on the pivot.
        Vector3 pos = Vector3.zero;
        Vector3 volumes = Vector3.one;

        if (Type == EBreakableType.MiddleAgesBox)
        {
            // Every entry lifts its box by half its height so it rests on the ground at the pivot.
            pos = new Vector3(0, 0.325f, 0);
            volumes = new Vector3(0.65f, 0.65f, 0.65f);
        }
        else if (Type == EBreakableType.WellVase3)
        {
            pos = new Vector3(0, 0.1625f, 0);
            volumes = new Vector3(0.585f, 0.325f, 0.585f);
        }
        else if (Type == EBreakableType.WellVase2)
        {
            pos = new Vector3(0, 0.825f, 0);
            volumes = new Vector3(0.45f, 1.65f, 0.45f);
        }
        else if (Type == EBreakableType.GYVase1)
        {
            pos = new Vector3(0, 0.325f, 0);
            volumes = new Vector3(0.585f, 0.65f, 0.585f);
        }
        else if (Type == EBreakableType.GYVase2)
        {
            pos = new Vector3(0, 0.4225f, 0);
            volumes = new Vector3(0.585f, 0.845f, 0.585f);
        }
        else if (Type == EBreakableType.GYVase3)
        {
            pos = new Vector3(0, 0.4875f, 0);
            volumes = new Vector3(0.585f, 0.975f, 0.585f);
        }
        else if (Type == EBreakableType.JungleSkull1)
        {
            pos = new Vector3(0, 0.35f, 0);
            volumes = new Vector3(0.7f, 0.7f, 0.6f);
        }
        else if (Type == EBreakableType.JungleStool1)
        {
            pos = new Vector3(0, 0.14f, 0);
            volumes = new Vector3(0.36f, 0.28f, 0.36f);
        }
        else if (Type == EBreakableType.JungleStool2)
        {
            pos = new Vector3(0, 0.175f, 0);
            volumes = new Vector3(0.45f, 0.35f, 0.45f);
        }
        else if (Type == EBreakableType.JungleVase1)
        {
            pos = new Vector3(0, 0.45f, 0);
            volumes = new Vector3(0.675f, 0.9f, 0.675f);
        }

        Gizmos.color = Color.blue;
        // Only yaw goes into the matrix, so pos and volumes are in an upright local space turned
        // around Y.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up), Vector3.one);
        Gizmos.DrawWireCube(pos, volumes);

        // The small sphere sits half the box width ahead along local forward, marking the front.
        Gizmos.DrawSphere(pos + 0.5f * volumes.x * Vector3.forward, 0.1f);
        #endregion
    }
}
