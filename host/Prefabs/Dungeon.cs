// Dungeon prefabs: the rooms the generator reads (DungeonRoomInfoMB, "Scripts" with mob, breakable and resource spawns and the boss room's chest/portal events) and the teleporters it places.
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Each inner array starts with the biome's folder name (the kind) and continues with that
        /// biome's room ids, so the loop in Dungeon reads the kind from index 0 and begins its room
        /// loop at index 1.
        /// </summary>
        static readonly string[][] s_dungeonRooms = {
            new[] { "Middleages", "WellEntrance1A", "WellBoss1A", "WellRoom1A", "WellRoom1B", "WellRoom1C", "WellRoom2A", "WellRoom2B", "WellRoom3A", "WellRoom3B", "WellRoom4A", "WellRoom4B",
                "GYEntrance1A", "GYBoss1A", "GYRoom1A", "GYRoom2A", "GYRoom3A", "GYRoom4A", "GYRoom5A",
                "MAEntrance1A", "MABoss1A", "MARoom1A", "MARoom2A", "MARoom3A", "MARoom3B", "MARoom4A", "MARoom5A", "MARoom5B", "Cave1A", "Cave2A", "Cave3A" },
            new[] { "Jungle", "RootEntrance0A", "RootBoss0A", "RootRoom0A", "RootRoom0B", "RootRoom1A", "RootRoom1B", "RootRoom2A", "RootRoom3A", "RootRoom3B",
                "BasicEntrance0A", "BasicBoss0A", "BasicBoss0B", "BasicRoom0A", "BasicRoom0B", "BasicRoom1A", "BasicRoom2A", "BasicRoom3A", "BasicRoom3B", "BasicRoom5A", "BasicRoom5B", "BasicRoom5C" },
        };

        static partial void Dungeon()
        {
            foreach (string[] biome in s_dungeonRooms)
                for (int i = 1; i < biome.Length; i++)
                {
                    // The loop counter i is shared by all iterations, so the lambda must not read
                    // biome[i] when it runs later, after the loop has left i at biome.Length.
                    // Copying the id and the kind into locals declared inside the loop gives each
                    // builder its own values.
                    string id = biome[i], kind = biome[0];
                    // For example, kind "Jungle" with id "RootBoss0A" registers
                    // "Prefab/Biomes/Dungeon/Jungle/Rooms/RootBoss0A".
                    Add("Prefab/Biomes/Dungeon/" + kind + "/Rooms/" + id, prefab => Room(prefab, kind, id));
                }
            Add("Prefab/Objects/TeleporterEntrance", Portal);
            Add("Prefab/Objects/TeleporterExit", Portal);
        }

        // A room of half size h (2h+1 cells a side), a door in the middle of each side the kind has, mob spawns in "Scripts";
        // a normal room also holds a breakable and a resource spot of its biome.
        static void Room(GameObject prefab, string biome, string id)
        {
            // A cave counts as an entrance and a boss room at once. For example, "Cave1A" sets all
            // three flags, "WellEntrance1A" only entrance, "GYBoss1A" only boss, and "WellRoom1A"
            // none.
            bool cave = id.StartsWith("Cave"), entrance = cave || id.Contains("Entrance"), boss = cave || id.Contains("Boss");
            // A non-cave entrance gets h = 1, a 3x3 room. A boss room or cave gets h = 3, 7x7. Any
            // other room gets h = 2, 5x5.
            int h = entrance && !cave ? 1 : boss ? 3 : 2;
            DungeonRoomInfoMB info = prefab.AddComponent<DungeonRoomInfoMB>();
            info.IsEntranceRoom = entrance;
            info.IsEndRoom = boss;
            // A cave is also marked normal, so it gets the breakable and resource spots as well as
            // the boss events.
            info.IsNormalRoom = cave || !(entrance || boss);
            info.SizeX = info.SizeY = h;
            info.EntrancePosition = new Vector2(h, h);
            info.EntranceDirection = EDirection.North;
            // An entrance or boss room has a single door at (h, 0). A normal room with h = 2 has
            // doors at (2,0), (4,2), (2,4) and (0,2), the middle of each side.
            info.DoorList = entrance || boss ? new[] { new Vector2(h, 0) }
                : new[] { new Vector2(h, 0), new Vector2(2 * h, h), new Vector2(h, 2 * h), new Vector2(0, h) };

            Transform scripts = Scenes.Make("Scripts", prefab.transform).transform;
            RoomMobSpawnGroups groups = Scenes.Make<RoomMobSpawnGroups>("MobSpawns", scripts);
            groups.MaxSpawnsPerCategory = new[] { 1 };
            // A value of 0 marks category 0, the only one, as the boss group; -1 means no boss
            // group.
            groups.IDForBossGroup = boss ? 0 : -1;
            RoomMobSpawn spawn = Scenes.Make<RoomMobSpawn>("MobSpawn0", groups.transform);
            spawn.CategoryID = 0;
            if (info.IsNormalRoom)
            {
                RoomBreakableSpawn breakable = Scenes.Make<RoomBreakableSpawn>("Breakable0", scripts);
                (breakable.Type, breakable.SpawnChance) = (biome == "Jungle" ? EBreakableType.JungleVase1 : EBreakableType.MiddleAgesBox, 1f);
                breakable.transform.localPosition = new Vector3(1f, 0f, 1f);
                RoomWorldResourceSpawn resource = Scenes.Make<RoomWorldResourceSpawn>("Resource0", scripts);
                resource.ResourceType = biome == "Jungle" ? EWorldResourceType.CoalVein : EWorldResourceType.Metal0Vein;
                resource.transform.localPosition = new Vector3(-1f, 0f, -1f);
            }
            // Rooms that are not boss rooms, caves included as bosses, stop here, without the boss
            // condition.
            if (!boss) return;
            RoomConditionMob condition = Scenes.Make<RoomConditionMob>("BossCondition", scripts);
            condition.SourceMobs = spawn;
            // The order of this array matters: the lines below add the chest event to index 0 and
            // the portal event to index 1.
            condition.OnDieTargets = new[] { Scenes.Make("BossChest", scripts), Scenes.Make("ExitPortal", scripts) };
            condition.OnAggroTargets = new GameObject[0];
            RoomEventSpawnChest chest = condition.OnDieTargets[0].AddComponent<RoomEventSpawnChest>();
            chest.Condition = ERoomConditions.Mob_Die;
            chest.ChestType = EChestType.DefaultSilver;
            condition.OnDieTargets[1].AddComponent<RoomEventSpawnPortal>().Condition = ERoomConditions.Mob_Die;
        }
    }
}
