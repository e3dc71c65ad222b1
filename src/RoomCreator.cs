/*
 * Edit-mode tool that keeps the room's DungeonRoomInfoMB size in sync and, when GenerateGround is
 * ticked, rebuilds a grid of ground tiles. In play mode it removes itself in Start. Gizmos mark
 * the entrance and door cells with the same grid mapping.
 */
using UnityEngine;

[RequireComponent(typeof(DungeonRoomInfoMB))]
[ExecuteInEditMode]
public class RoomCreator : MonoBehaviour
{
    public GameObject PrefabGround;
    public Transform ParentGround;
    public bool GenerateGround;
    public int SizeX;
    public int SizeY;
    DungeonRoomInfoMB m_roomInfo;

    /// <summary>
    /// Ground tile size before the prefab's scale is applied.
    /// </summary>
    protected float myGroundSizeX = 6.4f;
    protected float myGroundSizeY = 6.4f;

    void Start()
    {
        m_roomInfo = GetComponent<DungeonRoomInfoMB>();
        // The component does its work only outside play mode.
        if (Application.isPlaying)
            Destroy(this);
    }

    public void Update()
    {
        // Sizes below 1 are raised to 1 on every update.
        if (SizeX < 1) SizeX = 1;
        if (SizeY < 1) SizeY = 1;

        updateSize();
    }

    private void updateSize()
    {
        // m_roomInfo is set in Start; until then the sizes are not pushed.
        if (m_roomInfo != null)
        {
            m_roomInfo.SizeX = SizeX;
            m_roomInfo.SizeY = SizeY;
        }

        if (!GenerateGround || PrefabGround == null || ParentGround == null)
            return;
        // One-shot: cleared so the ground is rebuilt once per tick.
        GenerateGround = false;

        // Removes child 0 each pass until the parent is empty; DestroyImmediate is used because
        // this runs in edit mode.
        while (ParentGround.childCount > 0)
        {
            Transform child = ParentGround.GetChild(0);
            child.parent = null;
            DestroyImmediate(child.gameObject);
        }

        // Builds (2·SizeX+1) × (2·SizeY+1) tiles centred on the origin, e.g. size 1 by 1 gives 9.
        for (int y = -SizeY; y <= SizeY; y++)
            for (int x = -SizeX; x <= SizeX; x++)
            {
                Instantiate(PrefabGround, new Vector3(x * myGroundSizeX * PrefabGround.transform.localScale.x, 0, 
                    y * myGroundSizeY * PrefabGround.transform.localScale.z), Quaternion.identity, ParentGround);
            }
    }

    public void OnDrawGizmos()
    {
        if (m_roomInfo == null)
            return;

        float s = 1;

        if (m_roomInfo.IsEntranceRoom)
        {
            // Adding 0.5 puts the marker in the middle of the entrance cell.
            Vector3 pos = transformCoord(m_roomInfo.EntrancePosition + new Vector2(0.5f, 0.5f));
            // EntranceDirection's integer value times 90 degrees of yaw turns forward, so the blue
            // sphere points out of the entrance.
            Vector3 dir = pos + Quaternion.AngleAxis((int)m_roomInfo.EntranceDirection * 90, Vector3.up) * Vector3.forward * s;
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(dir, 0.5f * s);
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(pos, s);
        }

        if (PrefabGround == null)
            return;

        Gizmos.color = Color.green;
        foreach (Vector2 vect in m_roomInfo.DoorList)
            Gizmos.DrawCube(transformCoord(vect) + new Vector3(PrefabGround.transform.localScale.x * 0.5f * myGroundSizeX, 0, PrefabGround.transform.localScale.z * 0.5f * myGroundSizeY), new Vector3(s, s, s));
    }

    private Vector3 transformCoord(Vector2 val)
    {
        // Shifts cell coordinates by half the tile count and scales by tile width, 1.8 above the
        // object. Example: SizeX 1 gives 3 tiles, so val.x 0 lands 1.5 tile widths left of it.
        return new Vector3(transform.position.x + PrefabGround.transform.localScale.x * myGroundSizeX * (val.x - 0.5f * (2 * SizeX + 1)), transform.position.y + 1.8f,
            transform.position.z + PrefabGround.transform.localScale.z * myGroundSizeY * (val.y - 0.5f * (2 * SizeY + 1)));
    }
}
