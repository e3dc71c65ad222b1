// World prefabs: the biome passages and dungeon entrances (teleporters), the teleporter stones, and the POIs with their spawners and crafting stations.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NPCClass = POINPCSpawn.ENPCClass;

namespace Host
{
    public static partial class Prefabs
    {
        // What a POI's "Spawner" holds, by the POI's name: its NPCs (the first stands beside the POI's centre, the
        // others 10 m apart around it), its mobs and chest, and its resource spots. The villages (the biomes place them as
        // "mc_teleport_1" and "biome_q_teleport_1") have a teleporter stone at their centre and all their NPCs around it.
        static readonly (string biome, string poi, NPCClass[] npcs, string mob, EChestType chest, EWorldResourceType resource)[] s_pois = {
            ("Middleages", "POI_Village", new[] { NPCClass.Alchemist, NPCClass.Weaponcreator, NPCClass.Armorcreator, NPCClass.Chef, NPCClass.MasterSmith, NPCClass.Guard }, null, 0, 0),
            ("Middleages", "POI_Village2", new[] { NPCClass.Merchant, NPCClass.BarMerchant, NPCClass.MasterTailor, NPCClass.MasterAlchemist, NPCClass.Joker, NPCClass.Guard }, null, 0, 0),
            ("Jungle", "POI_Village", new[] { NPCClass.Merchant, NPCClass.Alchemist, NPCClass.Chef, NPCClass.MasterSmith, NPCClass.MasterAlchemist, NPCClass.Guard }, null, 0, 0),
            ("Middleages", "POI_TravMerchBirch1", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravMerchBirch2", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravMerchPine1", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravMerchPine2", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Jungle", "POI_TravMerchMaya1", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Jungle", "POI_TravMerchMaya2", new[] { NPCClass.TravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravMerchSmall_1", new[] { NPCClass.SmallTravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravMerchSmall_2", new[] { NPCClass.SmallTravelingMerchant }, null, 0, 0),
            ("Jungle", "POI_TravMerchSmall_1", new[] { NPCClass.SmallTravelingMerchant }, null, 0, 0),
            ("Jungle", "POI_TravMerchSmall_2", new[] { NPCClass.SmallTravelingMerchant }, null, 0, 0),
            ("Middleages", "POI_TravTailor1", new[] { NPCClass.Tailor }, null, 0, 0),
            ("Middleages", "POI_TravTailor2", new[] { NPCClass.Tailor }, null, 0, 0),
            ("Jungle", "POI_TravTailor1", new[] { NPCClass.Tailor }, null, 0, 0),
            ("Jungle", "POI_TravTailor2", new[] { NPCClass.Tailor }, null, 0, 0),
            ("Middleages", "POI_KnightBase", new[] { NPCClass.Guard, NPCClass.Guard }, null, 0, 0),
            ("Middleages", "POI_Lumberjack", new[] { NPCClass.MasterCarpenter }, null, 0, EWorldResourceType.Wood0Tree),
            ("Jungle", "POI_Lumberjack", new[] { NPCClass.MasterCarpenter }, null, 0, EWorldResourceType.Wood0Tree),
            // The farm's camp (farm_spawn_1): the tanner among the leather animals.
            ("Middleages", "POI_CampLeather", new[] { NPCClass.MasterTanner }, "", EChestType.DefaultBronze, EWorldResourceType.Wood0Tree),
            ("Middleages", "POI_BanditCamp", new NPCClass[0], "BanditK1", EChestType.BanditChest, 0),
            ("Middleages", "POI_BanditCamp_Birch", new NPCClass[0], "BanditA1", EChestType.BanditChest, 0),
            ("Middleages", "POI_BanditTower", new NPCClass[0], "BanditA1", EChestType.BanditChest, 0),
            ("Middleages", "POI_OrcCamp_1", new NPCClass[0], "OrcK1", EChestType.DefaultBronze, 0),
            ("Middleages", "POI_OrcCamp_2", new NPCClass[0], "OrcA1", EChestType.DefaultBronze, 0),
            ("Middleages", "POI_OrcVillage", new NPCClass[0], "OrcK1", EChestType.DefaultSilver, 0),
            ("Middleages", "POI_Graveyard1", new NPCClass[0], "ZombieK1", EChestType.DefaultBronze, 0),
            // The start spot: the chest the first tutorial names, beside the new character.
            ("Middleages", "POI_StartSpot", new NPCClass[0], null, EChestType.StartChest, 0),
            ("Middleages", "POI_Farm", new NPCClass[0], null, 0, EWorldResourceType.PotatoPlant),
            ("Middleages", "POI_Field_Corn", new NPCClass[0], null, 0, EWorldResourceType.CornPlant),
            ("Middleages", "POI_Field_Corn_Chest", new NPCClass[0], null, EChestType.DefaultBronze, EWorldResourceType.CornPlant),
            ("Middleages", "POI_Field_Wheat", new NPCClass[0], null, 0, EWorldResourceType.WheatPlant),
        };

        // The stations the recipes name (ECraftingTable) stand beside the master of their profession, 3 m from it and from
        // each other; the villages' oven and fireplace beside the centre.
        static readonly Dictionary<NPCClass, ECraftingTable[]> s_stations = new Dictionary<NPCClass, ECraftingTable[]> {
            [NPCClass.MasterSmith] = new[] { ECraftingTable.Furnace, ECraftingTable.Anvil },
            [NPCClass.MasterCarpenter] = new[] { ECraftingTable.BenchSaw },
            [NPCClass.MasterTailor] = new[] { ECraftingTable.Loom },
            [NPCClass.MasterTanner] = new[] { ECraftingTable.LeatherworkingStation },
        };

        static partial void World()
        {
            foreach (EBiomes biome in new[] { EBiomes.Middleages, EBiomes.Jungle })
            {
                string dir = "Prefab/Biomes/Overworld/" + biome + "/";
                Add(dir + "BiomePassage0", Teleporter);
                Add(dir + "POI_Teleporter", Stone);
            }
            foreach (string entrance in new[] { "Middleages/WellEntrance0", "Middleages/CaveEntrance0", "Middleages/GY_DungeonEntrance0", "Middleages/MA_DungeonEntrance0", "Jungle/DungeonEntranceBasic0", "Jungle/DungeonEntranceRoot0" })
                Add("Prefab/Biomes/Overworld/" + entrance, Portal);

            foreach (var poi in s_pois)
                Add("Prefab/Biomes/Overworld/" + poi.biome + "/" + poi.poi, prefab => {
                    Transform spawner = Scenes.Make("Spawner", prefab.transform).transform;
                    bool village = poi.poi == "POI_Village";
                    if (village)
                    {
                        GameObject stone = Scenes.Make("TeleporterStone", prefab.transform);
                        stone.transform.localPosition = new Vector3(1.5f, 0f, 0f);
                        Stone(stone);
                    }
                    for (int i = 0; i < poi.npcs.Length; i++)
                    {
                        float angle = (village ? i : i - 1) * Mathf.PI / 3f;
                        POINPCSpawn npc = Spot<POINPCSpawn>(spawner, i == 0 && !village ? new Vector3(1.5f, 0f, 0f) : new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 10f);
                        npc.NPCType = poi.npcs[i];
                        npc.DBMobID = npc.NPCName = npc.NPCType.ToString();
                        npc.UniqueNPCID = "NPC" + i;
                        // Masters and the traveling merchant speak a line first: their offers are the answers to its last line.
                        npc.TextLines = npc.NPCType >= NPCClass.MasterSmith || npc.NPCType == NPCClass.TravelingMerchant ? "Hello" : "";
                        if (s_stations.TryGetValue(npc.NPCType, out ECraftingTable[] tables))
                            for (int t = 0; t < tables.Length; t++)
                                Station(prefab, tables[t], npc.transform.localPosition + new Vector3(3f * t, 0f, 3f));
                    }
                    if (poi.poi.StartsWith("POI_Village"))
                    {
                        Station(prefab, ECraftingTable.Oven, new Vector3(-3f, 0f, 3f));
                        Station(prefab, ECraftingTable.Fireplace, new Vector3(-3f, 0f, -3f));
                    }
                    if (poi.mob != null)
                    {
                        POIMobSpawn mob = Spot<POIMobSpawn>(spawner, new Vector3(6f, 0f, 0f));
                        (mob.SpecificMob, mob.MobID, mob.UniqueMobID) = (poi.mob != "", poi.mob, "Mob0");
                    }
                    if (poi.chest != 0)
                    {
                        // The start chest stands in front of the spot, the others to one side, on the POI's footprint (3 cells
                        // each side of its centre) that levels the ground at the POI's height and keeps the terrain's blocks.
                        POIChestSpawn chest = Spot<POIChestSpawn>(spawner, poi.chest == EChestType.StartChest ? new Vector3(0f, 0f, 2f) : new Vector3(-2f, 0f, 0f));
                        (chest.ChestType, chest.UniqueChestID) = (poi.chest, "Chest0");
                        POIInfoMB ground = prefab.AddComponent<POIInfoMB>();
                        (ground.SizeX, ground.SizeY, ground.Grid) = (3, 3, Enumerable.Repeat(new POIInfoMB.Field(), 49).ToArray());
                    }
                    if (poi.resource != 0)
                        for (int i = 0; i < 2; i++)
                            Spot<POIWorldResourceSpawn>(spawner, new Vector3(-6f + 12f * i, 0f, 8f)).ResourceType = poi.resource;
                });
        }

        // A dungeon's portal (its overworld entrance, the entrance and exit inside): a player it brings out or in stands
        // 3.75 m in front of the other side's portal, within that portal's reach.
        static void Portal(GameObject prefab)
        {
            Teleporter(prefab);
            prefab.GetComponentInChildren<SphereCollider>(true).radius = 4.5f;
        }

        // A teleporter stone, used with the interact key.
        static void Stone(GameObject go)
        {
            go.AddComponent<WorldTeleporterStone>();
            Reach(go);
        }

        // A crafting station: a world object that is that table; its CraftingTable-layer indicator it adds itself (WorldObject).
        static void Station(GameObject prefab, ECraftingTable table, Vector3 position)
        {
            GameObject station = Scenes.Make(table.ToString(), prefab.transform);
            station.transform.localPosition = position;
            station.AddComponent<WorldObject>().CraftingTable = table;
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
