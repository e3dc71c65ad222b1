/*
 * Describes a teleporter as a versioned byte stream. The static create methods write it, and
 * ReceivedData, called from WorldObjectData.SetData, reads it back into the public fields. The
 * layout is version byte 0, two interior flags, the source coordinates, then target coordinates if
 * the flags match or a dungeon id if they differ, and last the direction as a byte. Reader and
 * writer must keep this order in step.
 */
using System;
using System.IO;
using UnityEngine;



public class WorldTeleporterData : WorldObjectData {




    public Index2D  BiomeCoordSource;
    public bool     SourceIsInterior;
    public Index2D  BiomeCoordTarget;
    public bool     TargetIsInterior;
    public string   DungeonID;
    public EDirection SourceDirection;



    public bool IsDungeonEntrance {
        // XOR is true when exactly one side is interior, so both an entrance (false, true) and an
        // exit (true, false) count.
        get { return SourceIsInterior ^ TargetIsInterior; }
    }






    protected override void ReceivedData() {
        MemoryStream ms = getData();

        byte version = CUtils.ReadFromStreamByte(ms);
        // Any version byte other than 0 throws, so a new layout needs its own branch here.
        if (version == (byte)0) {
            SourceIsInterior    = CUtils.ReadFromStreamBool(ms);
            TargetIsInterior    = CUtils.ReadFromStreamBool(ms);

            int x1 = CUtils.ReadFromStreamInt(ms);
            int y1 = CUtils.ReadFromStreamInt(ms);
            BiomeCoordSource = new Index2D(x1, y1);

            if (!IsDungeonEntrance) {
                int x2 = CUtils.ReadFromStreamInt(ms);
                int y2 = CUtils.ReadFromStreamInt(ms);
                BiomeCoordTarget = new Index2D(x2, y2);
            } else {
                // The stream holds no target coordinates in this case, so the target reuses the
                // source biome.
                BiomeCoordTarget = BiomeCoordSource;
                DungeonID = CUtils.ReadFromStreamString(ms);
            }
            SourceDirection = (EDirection)CUtils.ReadFromStreamByte(ms);
        } else {
            throw new Exception("Illegal version");
        }
    }





    public static MemoryStream createBiomeEntranceTeleporter( Index2D biomeCoord, EDirection direction) {
        // The target is the neighbouring biome in the given direction; both flags are false, so
        // coordinates are written instead of the null dungeon id.
        return createData(biomeCoord, false, biomeCoord.GetAdjacentIndex(direction), false, null, direction);
    }

    public static MemoryStream createDungeonEntrance(  Index2D biomeCoord, string dungeonId ) {
        return createData(biomeCoord, false, biomeCoord, true, dungeonId, EDirection.South);
    }

    public static MemoryStream createDungeonExit( Index2D biomeCoord, string dungeonId) {
        return createData(biomeCoord, true, biomeCoord, false, dungeonId, EDirection.North);
    }


    static private MemoryStream createData(Index2D sourceBiomeCoord, bool sourceIsInterior, Index2D targetBiomeCoord, bool targetIsInterior, string dungeonId, EDirection dir) {
        MemoryStream ms = new MemoryStream();
        CUtils.WriteToStream(ms, (byte)0);


        CUtils.WriteToStream(ms, sourceIsInterior);
        CUtils.WriteToStream(ms, targetIsInterior);

        CUtils.WriteToStream(ms, sourceBiomeCoord.X);
        CUtils.WriteToStream(ms, sourceBiomeCoord.Y);

        if (sourceIsInterior == targetIsInterior) {
            CUtils.WriteToStream(ms, targetBiomeCoord.X);
            CUtils.WriteToStream(ms, targetBiomeCoord.Y);
        } else {
            CUtils.WriteToStream(ms, dungeonId);
        }

        CUtils.WriteToStream(ms, (byte)dir);

        return ms;
    }


}
