/*
 * Interactive world object that moves an entity to another biome, or into or out of a dungeon,
 * using the WorldTeleporterData component on the same object. Teleporting happens only in a
 * non-client session. Each failure case logs an error and leaves the entity where it is.
 */
using UnityEngine;

public class WorldTeleporter : WorldObject
{
    protected WorldTeleporterData myTeleportData;

    protected override void EntityAwake()
    {
        base.EntityAwake();

        addEntityTag(CGlobals.ENTITYTAG_WORLD_OBJECT_TELEPORTER);

        // The teleporter cannot be harmed and can be interacted with from the start.
        IsInvulnerable = true;
        SetInteractableOnStart = true;

        myTeleportData = GetComponent<WorldTeleporterData>();
    }

    protected override void DoInteraction(WorldEntity entity)
    {
        // Client sessions stop here, and so does an object with no teleport data.
        if (GameVars.Session.IsClient || myTeleportData == null)
            return;

        if (myTeleportData == null)
        {
            Debug.LogError("Teleport data is null. [" + gameObject.name + "]");
            return;
        }

        // The target biome is looked up in the world generator by the coordinate stored in the
        // teleport data.
        WorldBiomeBase biome_target = TalDoriaWorldGen.getBiomeAt(myTeleportData.BiomeCoordTarget);

        if (biome_target == null)
        {
            Debug.LogError("Target biome was null at " + myTeleportData.BiomeCoordTarget + ". "
                + "[Source: " + myTeleportData.BiomeCoordSource + "; Seed: " + TalDoriaWorldGen.WorldSeed + "]");
            return;
        }

        if (myTeleportData.IsDungeonEntrance)
        {
            DungeonGeneratorBase dungeon_target = biome_target.tryGetDungeon(myTeleportData.DungeonID);
            if (dungeon_target != null)
            {
                if (myTeleportData.TargetIsInterior)
                {
                    // When entering a dungeon, the spawn point is set before the teleport. The
                    // world-to-world case sets it after the move, and leaving a dungeon sets none.
                    IRespawnable ir = entity as IRespawnable;
                    if (ir != null)
                        ir.SetSpawnPoint();

                    EntityManager.TeleportEntityIntoDungeon(entity, dungeon_target);
                }
                else
                {
                    EntityManager.TeleportEntityOutOfDungeon(entity, dungeon_target);
                }
            }
            else
            {
                Debug.LogError("Tried to teleport into/outo Dungeon ("
                    + myTeleportData.DungeonID
                    + ") from biome ("
                    + myTeleportData.BiomeCoordTarget
                    + "). But the dungeon was not loaded ... :(");
            }
        }
        else
        {
            // The target biome's entrance is looked up on the side opposite the source direction.
            EDirection dir = DirectionHelper.getOtherDirection(myTeleportData.SourceDirection);
            if (biome_target.hasEntranceAt(dir))
            {
                Vector2 targetCoord = biome_target.getEntranceCoord(dir);
                // The arrival point lies 3.75 units from the entrance coordinate along the source
                // direction vector, and the x and y of the 2D coordinate serve as world x and z.
                Vector2 xz = new Vector2(targetCoord.x, targetCoord.y)
                    + 3.75f * DirectionHelper.getDirVector(myTeleportData.SourceDirection);

                // The facing is 90 degrees per direction step, so an enum value of 2 gives 180.
                // The call also passes the target biome's region ID.
                EntityManager.TeleportEntityToWorld(entity, xz, 90 * (int)myTeleportData.SourceDirection, biome_target.RegionID);
                IRespawnable ir = entity as IRespawnable;
                if (ir != null)
                    ir.SetSpawnPoint();
            }
            else
            {
                Debug.LogError("Tried to teleport from Biome (" + myTeleportData.BiomeCoordSource + ") to (" + myTeleportData.BiomeCoordTarget + ")."
                    + " Direction: " + myTeleportData.SourceDirection + ". But there was no entrance ... this shouldn't happend actually :( "
                    + "[seed: " + TalDoriaWorldGen.WorldSeed + "]");
            }
        }
    }
}
