/*
 * Carries a teleport destination: a Unity position, a rotation, a region ID and a dungeon ID, each
 * stored exactly as passed in.
 */
using UnityEngine;

public class TeleportEvent : BaseEvent
{
  public Vector3 Position;
  public float Rotation;
  public int RegionID;
  public string DungeonID;

  public TeleportEvent(Vector3 position, float rotation, int regionID, string dungeonID)
  {
    this.Position = position;
    this.Rotation = rotation;
    this.RegionID = regionID;
    this.DungeonID = dungeonID;
  }
}
