// World prefabs: the biome passages, a POI with its spawners, and the dungeon rooms' info that biome generation reads.
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void World()
        {
            foreach (EBiomes biome in new[] { EBiomes.Middleages, EBiomes.Jungle })
                Add("Prefab/Biomes/Overworld/" + biome + "/BiomePassage0", prefab => {
                    prefab.AddComponent<WorldTeleporterData>();
                    prefab.AddComponent<WorldTeleporter>();
                });

            // The farm's camp (farm_spawn_1): a mob, a chest and a resource spot under its "Spawner".
            Add("Prefab/Biomes/Overworld/Middleages/POI_CampLeather", prefab => {
                Transform spawner = new GameObject("Spawner").transform;
                spawner.SetParent(prefab.transform, false);
                POIMobSpawn mob = Child<POIMobSpawn>(spawner, new Vector3(2f, 0f, 0f));
                mob.UniqueMobID = "Mob0";
                mob.MobStage = EMobStage.Normal;
                Child<POIChestSpawn>(spawner, new Vector3(-2f, 0f, 0f)).UniqueChestID = "Chest0";
                Child<POIWorldResourceSpawn>(spawner, new Vector3(0f, 0f, 3f)).ResourceType = EWorldResourceType.Wood0Tree;
            });

            // Rooms are read for their kind only (entrance, end, normal) until a dungeon is entered.
            string[][] rooms = {
                new[] { "Middleages", "WellEntrance1A", "WellBoss1A", "WellRoom1A", "WellRoom1B", "WellRoom1C", "WellRoom2A", "WellRoom2B", "WellRoom3A", "WellRoom3B", "WellRoom4A", "WellRoom4B",
                    "GYEntrance1A", "GYBoss1A", "GYRoom1A", "GYRoom2A", "GYRoom3A", "GYRoom4A", "GYRoom5A",
                    "MAEntrance1A", "MABoss1A", "MARoom1A", "MARoom2A", "MARoom3A", "MARoom3B", "MARoom4A", "MARoom5A", "MARoom5B" },
                new[] { "Jungle", "RootEntrance0A", "RootBoss0A", "RootRoom0A", "RootRoom0B", "RootRoom1A", "RootRoom1B", "RootRoom2A", "RootRoom3A", "RootRoom3B",
                    "BasicEntrance0A", "BasicBoss0A", "BasicBoss0B", "BasicRoom0A", "BasicRoom0B", "BasicRoom1A", "BasicRoom2A", "BasicRoom3A", "BasicRoom3B", "BasicRoom5A", "BasicRoom5B", "BasicRoom5C" },
            };
            foreach (string[] list in rooms)
                for (int i = 1; i < list.Length; i++)
                {
                    string id = list[i];
                    Add("Prefab/Biomes/Dungeon/" + list[0] + "/Rooms/" + id, prefab => {
                        DungeonRoomInfoMB info = prefab.AddComponent<DungeonRoomInfoMB>();
                        info.IsEntranceRoom = id.Contains("Entrance");
                        info.IsEndRoom = id.Contains("Boss");
                        info.IsNormalRoom = id.Contains("Room");
                        info.SizeX = info.SizeY = 1;
                        info.DoorList = new Vector2[0];
                    });
                }
        }

        static T Child<T>(Transform parent, Vector3 position) where T : Component
        {
            GameObject obj = new GameObject(typeof(T).Name);
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = position;
            return obj.AddComponent<T>();
        }
    }
}
