/*
 * A world object that registers itself with a player on the first touch and opens the teleport
 * window on later touches. Interaction is ignored on clients and for non-player entities. When
 * AddTeleporter accepts this stone's XZ position, the player gets an effect and announcements.
 * Otherwise the window opens with destinations computed from the player's collection and current
 * position.
 */
using UnityEngine;

public class WorldTeleporterStone : WorldObject
{
    protected override void EntityAwake()
    {
        base.EntityAwake();

        addEntityTag(CGlobals.ENTITYTAG_WORLD_OBJECT_TELEPORTER_STONE);
        IsInvulnerable = true;
        SetInteractableOnStart = true;
    }

    protected override void DoInteraction(WorldEntity entity)
    {
        if (GameVars.Session.IsClient) { return; }

        Player p = entity as Player;
        if (p == null) { return; }

        if(p.TeleporterCollection.AddTeleporter(new Vector2(Position.x, Position.z)))
        {
            p.CreateEffectOnMe("Magic/NewTeleportStone", EHeightPlace.Bottom, true);
            ScreenAnnouncement.Instance.beginAnnouncementCreationFor(p);
            ScreenAnnouncement.Instance.setAnnouncementText(new LngTextToken("BAMessage.NewTeleporterFound"));
            ScreenAnnouncement.Instance.endAnnouncementCreation();

            ReceiveAnnouncement.Instance.AddAnnouncementFor(p, new LngTextToken("BAMessage.NewTeleporterFound"));
        }
        else
        {
            BaseManager<TeleporterStoneWindowManager>.Instance.OpenWindowFor(p, new TeleporterStoneWindowManager.TeleporterConfig(p.TeleporterCollection, p.Position));
        }
    }
}
