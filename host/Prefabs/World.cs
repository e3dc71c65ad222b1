// World prefabs: the biome passages (teleporters) and a POI with its spawners.
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        static partial void World()
        {
            foreach (EBiomes biome in new[] { EBiomes.Middleages, EBiomes.Jungle })
                Add("Prefab/Biomes/Overworld/" + biome + "/BiomePassage0", Teleporter);

            // The farm's camp (farm_spawn_1): a mob, a chest and a resource spot under its "Spawner".
            Add("Prefab/Biomes/Overworld/Middleages/POI_CampLeather", prefab => {
                Transform spawner = new GameObject("Spawner").transform;
                spawner.SetParent(prefab.transform, false);
                POIMobSpawn mob = Spot<POIMobSpawn>(spawner, new Vector3(2f, 0f, 0f));
                mob.UniqueMobID = "Mob0";
                mob.MobStage = EMobStage.Normal;
                Spot<POIChestSpawn>(spawner, new Vector3(-2f, 0f, 0f)).UniqueChestID = "Chest0";
                Spot<POIWorldResourceSpawn>(spawner, new Vector3(0f, 0f, 3f)).ResourceType = EWorldResourceType.Wood0Tree;
            });
        }

        static T Spot<T>(Transform parent, Vector3 position) where T : Component
        {
            GameObject obj = new GameObject(typeof(T).Name);
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = position;
            return obj.AddComponent<T>();
        }
    }
}
