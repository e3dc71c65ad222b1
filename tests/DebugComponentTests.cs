using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The debug components, each the only object of a test scene opened through host/.
    public class DebugComponentTests
    {
        // Boots, carries out the typed lines as host/ does (a line's frames run after it; "set" lines take none), then the caller's part; returns the log.
        static string Run(string[] lines, Action<StringWriter> then = null)
        {
            var log = new StringWriter(); var old = Console.Out; Console.SetOut(log);
            try
            {
                Harness.Boot();
                Harness.Typed(lines);
                then?.Invoke(log);
            }
            finally { Console.SetOut(old); }
            return log.ToString();
        }

        static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);

        [Fact]
        public void StatCollectionTestLogsLifeFollowingConstitutionThroughTheChestSwap()
        {
            string log = Run(new[] { "scene DebugTest_StatCollection", "wait 2" });
            string[] lines = log.Split('\n').Select(l => l.Trim()).ToArray();
            string After(string step) => lines[Array.IndexOf(lines, "Warning: < " + step + " >") + 1];
            Assert.Equal("Life: 10/10(10;0;10)", After("set to max"));
            Assert.Equal("Life: 10/30(30;20;30)", After("added Equipment"));
            Assert.Equal("Life: 30/40(40;30;40)", After("swapping finished"));
            Assert.Contains("Constitution: 15(0;15)", log);
        }

        [Fact]
        public void DataManagerTestSavesTheCharacterAndReadsItsNameBack()
        {
            string log = Run(new[] { "scene DebugTest_DataManager", "wait 2" });
            Assert.True(File.Exists(DataFile("test.dat")));
            Assert.Contains("\nabca", log);
        }

        [Fact]
        public void BiomeTestSavesTheRegionAndLoadsItBackToTheSameLength()
        {
            // The save and the load go through the data manager's IO thread: the frames keep about real time, as the player's do.
            string log = Run(new[] { "scene DebugTest_Biome" }, output => {
                for (int i = 0; i < 600 && !output.ToString().Contains("AFTER: "); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(5); }
            });
            string[] lines = log.Split('\n').Select(l => l.Trim()).ToArray();
            string before = lines.First(l => l.StartsWith("BEFORE: ")).Substring(8);
            Assert.Contains("AFTER: " + before, lines);
            Assert.True(File.Exists(DataFile("test.biome")));
        }

        [Fact]
        public void MPDungeonTestRoundTripsTheDungeonStream()
        {
            string log = Run(new[] { "scene DebugTest_MPDungeon", "wait 2" });
            string before = log.Split('\n').First(l => l.StartsWith("BEFORE: ")).Substring(8);
            Assert.Contains("AFTER: " + before, log);
            Assert.NotEqual("0", before.Trim());
        }

        [Fact]
        public void BiomeCreationTestDrawsEachRegionWithItsEntrancesStepByStep()
        {
            // The seed is read in Start: it is set in the editor, then the scene plays; each step waits for nextStep.
            const string set = "set DebugTest_BiomeCreation DebugTest_BiomeCreation ";
            string log = Run(new[] { "edit DebugTest_BiomeCreation", set + "WorldSeed 4242", set + "nextStep true", "scene", "wait 70" });
            DebugTest_BiomeCreation test = GameObject.Find("DebugTest_BiomeCreation").GetComponent<DebugTest_BiomeCreation>();
            Assert.Contains("Seed: 4242", log);
            Assert.Single(log.Split('\n'), l => l.Contains("] Entraces at ["));
            Assert.False(test.nextStep);
            WorldBiomeBase centre = TalDoriaWorldGen.getBiomeAt(new Index2D(0, 0));
            GameObject ground = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Select(r => r.gameObject).Single(g => g.transform.parent == null);
            Assert.Equal(Vector3.zero, ground.transform.position);
            Assert.Equal(centre.BiomeType == EBiomes.Middleages ? Color.yellow : Color.green, ground.GetComponent<MeshRenderer>().material.color);
            int entrances = new[] { EDirection.North, EDirection.East, EDirection.South, EDirection.West }.Count(centre.hasEntranceAt);
            Assert.Equal(entrances, ground.transform.childCount);
            Assert.Equal(8, test.m_steps.Count);
            Harness.Typed(set + "nextStep true", "wait 70");
            Assert.Equal(7, test.m_steps.Count);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Count(r => r.transform.parent == null));
        }

        [Fact]
        public void SceneHelpersSetTimeScaleAndPlaceTheSuns()
        {
            // In the editor the sun system follows its fields; in play mode it places the suns once and removes itself.
            Run(new[] { "edit SunSystem", "set SunSystem SunSystem Sun2 SunSystem", "set SunSystem SunSystem Rotation 10", "wait 1" });
            Vector3 sun = GameObject.Find("SunSystem").transform.localRotation.eulerAngles;
            Assert.Equal(30f, sun.x, 3);
            Assert.Equal(250f, sun.y, 3);
            Harness.Typed("scene SunSystem", "wait 1");
            Assert.Null(GameObject.Find("SunSystem").GetComponent<SunSystem>());

            Harness.Typed("scene TimeChanger Animator", "set TimeChanger TimeChanger TimeScale 0.5", "wait 1");
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(0.5f, BaseManager<SGTimeManager>.Instance.TimeScale);
            Assert.Equal(0.5f, GameObject.Find("TimeChanger").GetComponent<Animator>().speed);

            Harness.Typed("scene TriggerStarter Animator", "set TriggerStarter TriggerStarter Target TriggerStarter", "set TriggerStarter TriggerStarter Trigger Open", "wait 2");
            Animator door = GameObject.Find("TriggerStarter").GetComponent<Animator>();
            Assert.False(door.GetBool("Open"));
            Harness.Typed("set TriggerStarter TriggerStarter DoIt true", "wait 1");
            Assert.True(door.GetBool("Open"));
        }

        [Fact]
        public void PoiCreatorInTheEditorSizesTheGridAndLaysAPreviewTileOnEachCell()
        {
            const string set = "set POICreator POICreator ";
            Run(new[] { "edit POICreator", set + "SizeX 2", set + "SizeZ 1", set + "ShowGroundPreview true", set + "PathMode AttachToPath", set + "PathPoint 1,2", "wait 1" });
            GameObject obj = GameObject.Find("POICreator");
            POIInfoMB info = obj.GetComponent<POIInfoMB>();
            Assert.Equal(POIInfo.EPathMode.AttachToPath, info.PathMode);
            Assert.Equal(new Vector2(1, 2), info.PathPoint);
            Assert.Empty(obj.GetComponentsInChildren<POIEditorTile>()); // no ground material yet
            Harness.Typed(set + "GroundMaterial Materials/POIGround", "wait 1");
            POIEditorTile[] tiles = obj.GetComponentsInChildren<POIEditorTile>();
            Assert.Equal(5 * 3, tiles.Length);
            POIEditorTile corner = tiles.Single(t => t.X == 4 && t.Y == 2);
            Assert.Equal(new Vector3(2 * POICreator.TILE_SIZE, 0f, POICreator.TILE_SIZE), corner.transform.localPosition);

            // A tile randomizes its value between its bounds and snaps to its height; both are written to the POI's grid.
            POIEditorTile tile = Host.Player.FindActive("Quad").GetComponent<POIEditorTile>();
            Harness.Typed("set Quad POIEditorTile MinValue 5", "set Quad POIEditorTile MaxValue 5", "set Quad POIEditorTile TileHeight 3", "set Quad POIEditorTile RandomizeNow true", "wait 1");
            Assert.False(tile.RandomizeNow);
            Assert.Equal((5, 3), (info.getGridAt(tile.X, tile.Y), info.getHeightAt(tile.X, tile.Y)));
            Assert.Equal(3 * POICreator.TILE_SIZE, tile.transform.localPosition.y, 4);

            Harness.Typed(set + "ShowGroundPreview false", "wait 1");
            Assert.Empty(obj.GetComponentsInChildren<POIEditorTile>());

            // The authoring tools are edit-mode only: in play mode they remove themselves and leave their data components.
            Harness.Typed("scene POICreator", "wait 1");
            Assert.Null(GameObject.Find("POICreator").GetComponent<POICreator>());
            Assert.NotNull(GameObject.Find("POICreator").GetComponent<POIInfoMB>());
        }

        [Fact]
        public void RoomCreatorInTheEditorSizesTheRoomAndLaysItsGroundTiles()
        {
            // The ground tiles go under the room object itself; the prefab is the debug room ground from Resources.
            const string set = "set RoomCreator RoomCreator ";
            Run(new[] { "edit RoomCreator", set + "SizeX 2", set + "SizeY 1", set + "GenerateGround true", "wait 1" });
            GameObject obj = GameObject.Find("RoomCreator");
            RoomCreator creator = obj.GetComponent<RoomCreator>();
            DungeonRoomInfoMB info = obj.GetComponent<DungeonRoomInfoMB>();
            Assert.Equal((2, 1), (info.SizeX, info.SizeY));
            Assert.Equal(0, obj.transform.childCount); // no prefab and parent yet
            Harness.Typed(set + "PrefabGround Debug/RoomGround", set + "ParentGround RoomCreator", "wait 1");
            Assert.Equal(5 * 3, obj.transform.childCount);
            Assert.False(creator.GenerateGround);
            Assert.Equal(new Vector3(2 * 6.4f, 0f, -6.4f), obj.transform.GetChild(4).position);
        }

        [Fact]
        public void ChunkRegionTestSavesTheChunksAndSpawnsThemAgainAfterRemoval()
        {
            // The test scene holds the Ingame world's engine and chunk manager beside the component.
            // The respawned chunks load one at a time through the save thread.
            string[] regions = { "0,0,0", "-1,0,0", "0,-1,0", "0,0,-1", "-1,-1,0", "0,-1,-1" };
            string log = Run(new[] { "scene DebugTest_ChunkRegion IngameWorld", "wait 450" }, output => {
                for (int i = 0; i < 2000 && !output.ToString().EndsWith("Chunks spawned. Start saving!" + Environment.NewLine); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(1); }
                // The save thread writes the region files in its own time.
                for (int i = 0; i < 1000 && (ChunkManagerMP.ListChunks.Values.Any(c => !c.VoxelsDone) || !regions.All(r => File.Exists(DataFile(r + ".chunks")))); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(1); }
            });
            Assert.Contains("Voxel-Engine: World saved successfully.", log);
            Assert.Contains("All chunks get destroyed now. Restart spawning", log);
            Assert.Equal(2, log.Split("Chunks spawned. Start saving!").Length - 1);
            // The regions the 15 chunks fall in were written, and the same 15 chunks are back.
            foreach (string region in regions)
                Assert.True(File.Exists(DataFile(region + ".chunks")), region);
            Assert.Equal(15, ChunkManagerMP.ListChunks.Count);
            Assert.All(ChunkManagerMP.ListChunks.Values, c => Assert.True(c.VoxelsDone));
        }

        [Fact]
        public void BiomeTestForcesTheBiomeAndTeleportsItsEntityIntoTheDungeon()
        {
            // The fields are read in Start: they are set in the editor, then the scene plays; F2 and F1 log the biome.
            const string set = "set BiomeTest BiomeTest ";
            string log = Run(new[] { "edit BiomeTest IngameWorld WorldEntity MultiplayerCameraChunkLoader", set + "MainEntity BiomeTest",
                set + "ForcedBiome Jungle", set + "BiomeX 2", set + "BiomeY 1", set + "DungeonID 406", "scene", "wait 3", "key F2", "key F1" });
            WorldEntity entity = GameObject.Find("BiomeTest").GetComponent<WorldEntity>();
            Assert.Equal("BiomeTest_Jungle", Uniblocks.Engine.WorldName);
            Assert.Equal(EBiomes.Jungle, TalDoriaWorldGen.getBiomeAt(5, -3).BiomeType);
            Assert.Equal("2_1_406", entity.DungeonID);
            DungeonGeneratorBase dungeon = TalDoriaWorldGen.getBiomeAt(2, 1).tryGetDungeon("2_1_406");
            Assert.Equal(dungeon.HeightValue, entity.transform.position.y, 3);
            Assert.Contains("Biome at (2_1) is Jungle", log);
            Assert.Contains(log.Split('\n'), l => l.StartsWith("Warning: Test (") && l.Contains("Biome at (2_1) is Jungle")); // F1 in the dungeon
        }

        [Fact]
        public void CharacterTestHostsTheDebugSessionAndEquipsTheNamedItems()
        {
            // The test scene is the Ingame scene with the component, as hosting needs its screen; the items are set in the editor.
            const string set = "set CharacterTest CharacterTest ";
            Run(new[] { "edit CharacterTest Ingame", set + "ShowHead true", set + "EquipHead HelmetTest", set + "ShowFeet true", set + "EquipFeet BootsTest", set + "EquipChest ChestTest", "scene" });
            global::Player player = Harness.RunUntilIngame();
            Host.Player.RunFrames(2);
            Assert.Equal("debug", GameVars.Session.WorldName);
            Assert.Equal(EPlayerClass.Knight, GameVars.Session.MyCharacter.Customization.MyClass);
            Assert.Equal("HelmetTest", player.Equipment.getEquipment(EEquipmentSlot.Head).ID);
            Assert.Equal("BootsTest", player.Equipment.getEquipment(EEquipmentSlot.Feet).ID);
            Assert.Null(player.Equipment.getEquipment(EEquipmentSlot.Chest)); // not shown
        }

        [Fact]
        public void DebugDungeonGeneratorLaysAColouredTileOnEveryLayoutCell()
        {
            // No biome lists this generator: it is run as the dungeon manager runs any generator handed to it.
            Harness.Boot();
            TalDoriaWorldGen.Init();
            var biome = new WorldBiomeJungleMaya(0, 0, 1, new[] { true, true, true, true });
            var dungeon = new DungeonGeneratorDebug("Area.Dungeon.Debug", new[] { "BasicEntrance0A", "BasicBoss0A", "BasicRoom0A", "BasicRoom1A", "BasicRoom2A" });
            dungeon.prepareDungeon(biome, "0_0_debug", 1);
            BaseManager<DungeonManager>.Instance.spawnDungeon(dungeon);
            Transform parent = GameObject.Find("DungeonParent").transform;
            Assert.Equal(new Vector3(0, -1000, 0), parent.position);
            Assert.True(parent.childCount > 10);
            foreach (Transform tile in parent)
            {
                string[] cell = tile.name.Substring(tile.name.IndexOf(")") + 1).Split('_');
                Assert.Matches("^(Room|Hallway|Connector|Yellow|Red)Ground", tile.name);
                Assert.Equal(new Vector3(dungeon.TileSize * int.Parse(cell[0]), 0, dungeon.TileSize * int.Parse(cell[1])), tile.localPosition);
            }
            Assert.Contains(parent.Cast<Transform>(), t => t.name.StartsWith("RoomGround"));
        }
    }
}
