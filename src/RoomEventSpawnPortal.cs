/*
 * Spawns a dungeon exit teleporter under this object when its condition fires and sets MyState to
 * 1, so a later Init with a nonzero saved state latches the event and respawns the portal at once.
 */
using UnityEngine;

public class RoomEventSpawnPortal : RoomEventBase
{
    public float Rotation;

    protected override void OnInit()
    {
        OneTime = true;
        if(MyState > 0)
        {
            setEventTriggered();
            spawnPortal();
        }
    }

    protected override bool OnEvent(object sender, ERoomConditions condition, bool forced)
    {
        // Setting MyState raises OnStateChanged, letting listeners record the spawn.
        MyState = 1;
        spawnPortal();
        return true;
    }

    void spawnPortal()
    {
        GameObject g = BaseManager<SGDataManager>.Instance.LoadPrefabObjects("TeleporterExit");
        GameObject portal = GameObject.Instantiate(g);
        portal.transform.parent = transform;
        portal.transform.localPosition = Vector3.zero;
        // Rotation is in degrees about the up axis, relative to this object.
        portal.transform.localRotation = Quaternion.AngleAxis(Rotation, Vector3.up);
        var entity = portal.GetComponent<WorldEntity>();
        entity.setArea(myDungeon.MyBiome.RegionID, myDungeon.DungeonID);
        var data = portal.GetComponent<WorldTeleporterData>();
        data.SetData(WorldTeleporterData.createDungeonExit(myDungeon.MyBiome.BiomeCoord, myDungeon.DungeonID));
    }

    /// <summary>
    /// Editor outline: a 2×3×0.75 box standing on the floor, with a small sphere marking the facing
    /// direction.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 s = new Vector3(2, 3, 0.75f);
        Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.AngleAxis(Rotation, Vector3.up), Vector3.one);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(new Vector3(0, 0.5f * s.y, 0), s);

        Gizmos.matrix = Matrix4x4.identity;

        Vector3 direction = Quaternion.AngleAxis(Rotation, Vector3.up) * Vector3.forward;
        Gizmos.DrawWireSphere(transform.position + new Vector3(0, 0.5f * s.y, 0) + direction * 0.5f, 0.25f);
    }
}
