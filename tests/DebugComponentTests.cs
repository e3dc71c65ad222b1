using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Jobs 108-119: the debug components, each the only object of a test scene opened through host/.
    public class DebugComponentTests
    {
        // Boots, opens the test scene (typed as "scene Name"), lets the caller set the inspector fields, runs the frames; returns the log.
        static string RunScene(string scene, int frames, Action<GameObject> setup = null, Action<StringWriter> then = null)
        {
            var log = new StringWriter(); var old = Console.Out; Console.SetOut(log);
            try
            {
                Harness.Boot();
                Host.Player.Execute("scene " + scene);
                setup?.Invoke(GameObject.Find(scene.Split(' ')[0]));
                Host.Player.RunFrames(frames);
                then?.Invoke(log);
            }
            finally { Console.SetOut(old); }
            return log.ToString();
        }

        static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);

        [Fact]
        public void StatCollectionTestLogsLifeFollowingConstitutionThroughTheChestSwap()
        {
            string log = RunScene("DebugTest_StatCollection", 2);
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
            string log = RunScene("DebugTest_DataManager", 2);
            Assert.True(File.Exists(DataFile("test.dat")));
            Assert.Contains("\nabca", log);
        }

        [Fact]
        public void BiomeTestWritesTheSerializedRegion()
        {
            string log = RunScene("DebugTest_Biome", 5);
            long before = long.Parse(log.Split('\n').First(l => l.StartsWith("BEFORE: ")).Substring(8));
            // The save goes through the data manager's IO thread.
            for (int i = 0; i < 100 && !File.Exists(DataFile("test.biome")); i++) System.Threading.Thread.Sleep(20);
            System.Threading.Thread.Sleep(100);
            MemoryStream saved = BaseManager<SGDataManager>.Instance.LoadSavegameData("test.biome", null);
            Assert.Equal(before, saved.Length);
            saved.Position = 0;
            Assert.True(new WorldBiomeJungleMaya(saved).hasEntranceAt(EDirection.West));
        }

        [Fact]
        public void MPDungeonTestRoundTripsTheDungeonStream()
        {
            string log = RunScene("DebugTest_MPDungeon", 2);
            string before = log.Split('\n').First(l => l.StartsWith("BEFORE: ")).Substring(8);
            Assert.Contains("AFTER: " + before, log);
            Assert.NotEqual("0", before.Trim());
        }

        [Fact]
        public void BiomeCreationTestDrawsEachRegionWithItsEntrancesStepByStep()
        {
            DebugTest_BiomeCreation test = null;
            string log = RunScene("DebugTest_BiomeCreation", 2, obj => {
                test = obj.GetComponent<DebugTest_BiomeCreation>();
                test.WorldSeed = 4242;
                test.nextStep = true;
            });
            Host.Player.RunFrames((int)(2.2f / PlayerLoopRunner.FrameTime));
            Assert.Contains("Seed: 4242", log);
            Assert.False(test.nextStep);
            WorldBiomeBase centre = TalDoriaWorldGen.getBiomeAt(new Index2D(0, 0));
            GameObject ground = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Select(r => r.gameObject).Single(g => g.transform.parent == null);
            Assert.Equal(Vector3.zero, ground.transform.position);
            Assert.Equal(centre.BiomeType == EBiomes.Middleages ? Color.yellow : Color.green, ground.GetComponent<MeshRenderer>().material.color);
            int entrances = new[] { EDirection.North, EDirection.East, EDirection.South, EDirection.West }.Count(centre.hasEntranceAt);
            Assert.Equal(entrances, ground.transform.childCount);
            Assert.Equal(8, test.m_steps.Count);
        }

        [Fact]
        public void SceneHelpersSetTimeScaleAndPlaceTheSuns()
        {
            Transform[] suns = null;
            RunScene("SunSystem", 2, obj => {
                SunSystem system = obj.GetComponent<SunSystem>();
                suns = new[] { new GameObject("Sun0").transform, new GameObject("Sun1").transform, new GameObject("Sun2").transform };
                (system.Sun0, system.Sun1, system.Sun2, system.Rotation) = (suns[0], suns[1], suns[2], 10f);
            });
            Assert.Null(GameObject.Find("SunSystem").GetComponent<SunSystem>());
            Assert.Equal(250f, suns[2].localRotation.eulerAngles.y, 3);
            Assert.Equal(30f, suns[1].localRotation.eulerAngles.x, 3);

            Host.Player.Execute("scene TimeChanger");
            Animator animator = new GameObject("Model").AddComponent<Animator>();
            animator.transform.SetParent(GameObject.Find("TimeChanger").transform);
            GameObject.Find("TimeChanger").GetComponent<TimeChanger>().TimeScale = 0.5f;
            Host.Player.RunFrames(1);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(0.5f, BaseManager<SGTimeManager>.Instance.TimeScale);
            Assert.Equal(0.5f, animator.speed);

            // The trigger starter fires its trigger once, and again only after Reset.
            Host.Player.Execute("scene TriggerStarter");
            TriggerStarter starter = GameObject.Find("TriggerStarter").GetComponent<TriggerStarter>();
            Animator door = new GameObject("Door").AddComponent<Animator>();
            (starter.Target, starter.Trigger, starter.DoIt) = (door.gameObject, "Open", true);
            Host.Player.RunFrames(2);
            Assert.True(door.GetBool("Open"));
            door.Rebind();
            Host.Player.RunFrames(1);
            Assert.False(door.GetBool("Open"));
            starter.Reset = true;
            Host.Player.RunFrames(2);
            Assert.True(door.GetBool("Open"));
        }

        [Fact]
        public void PoiEditorTileRandomizesItsValueAndSnapsToItsHeightWhileTheEditorToolsLeavePlayMode()
        {
            POIEditorTile tile = null;
            int changes = 0;
            RunScene("POIEditorTile", 1, obj => {
                tile = obj.GetComponent<POIEditorTile>();
                tile.Init(3, 4, 1);
                tile.OnValueChanged += (s, e) => changes++;
                (tile.MinValue, tile.MaxValue, tile.RandomizeNow, tile.TileHeight) = (7, 7, true, 2);
            });
            Assert.Equal(7, tile.TileValue);
            Assert.Equal(1, changes);
            Assert.False(tile.RandomizeNow);
            Assert.Equal(2 * POICreator.TILE_SIZE, tile.transform.localPosition.y, 4);

            // The authoring tools are edit-mode only: in play mode they remove themselves and leave their data components.
            Host.Player.Execute("scene POICreator");
            Host.Player.RunFrames(2);
            Assert.Null(GameObject.Find("POICreator").GetComponent<POICreator>());
            Assert.NotNull(GameObject.Find("POICreator").GetComponent<POIInfoMB>());
        }

        [Fact]
        public void PoiCreatorInTheEditorSizesTheGridAndLaysAPreviewTileOnEachCell()
        {
            Harness.Boot();
            Host.Player.Execute("edit POICreator");
            GameObject obj = GameObject.Find("POICreator");
            POICreator creator = obj.GetComponent<POICreator>();
            (creator.GroundMaterial, creator.BlockPrefabs, creator.SizeX, creator.SizeZ, creator.ShowGroundPreview) = (new Material(), new GameObject[0], 2, 1, true);
            creator.PathMode = POIInfo.EPathMode.AttachToPath;
            creator.PathPoint = new Vector2(1, 2);
            Host.Player.RunFrames(2);
            POIInfoMB info = obj.GetComponent<POIInfoMB>();
            Assert.Equal(POIInfo.EPathMode.AttachToPath, info.PathMode);
            Assert.Equal(new Vector2(1, 2), info.PathPoint);
            POIEditorTile[] tiles = obj.GetComponentsInChildren<POIEditorTile>();
            Assert.Equal(5 * 3, tiles.Length);
            POIEditorTile corner = tiles.Single(t => t.X == 4 && t.Y == 2);
            Assert.Equal(new Vector3(2 * POICreator.TILE_SIZE, 0f, POICreator.TILE_SIZE), corner.transform.localPosition);

            // A tile's new value and height are written to the POI's grid.
            (corner.MinValue, corner.MaxValue, corner.RandomizeNow, corner.TileHeight) = (5, 5, true, 3);
            Host.Player.RunFrames(1);
            Assert.Equal(5, info.getGridAt(4, 2));
            Assert.Equal(3, info.getHeightAt(4, 2));

            creator.ShowGroundPreview = false;
            Host.Player.RunFrames(1);
            Assert.Empty(obj.GetComponentsInChildren<POIEditorTile>());
        }

        [Fact]
        public void RoomCreatorInTheEditorSizesTheRoomAndLaysItsGroundTiles()
        {
            Harness.Boot();
            Host.Player.Execute("edit RoomCreator");
            GameObject obj = GameObject.Find("RoomCreator");
            RoomCreator creator = obj.GetComponent<RoomCreator>();
            creator.PrefabGround = new GameObject("Ground");
            creator.ParentGround = new GameObject("Tiles").transform;
            (creator.SizeX, creator.SizeY, creator.GenerateGround) = (2, 1, true);
            Host.Player.RunFrames(2);
            DungeonRoomInfoMB info = obj.GetComponent<DungeonRoomInfoMB>();
            Assert.Equal((2, 1), (info.SizeX, info.SizeY));
            Assert.Equal(5 * 3, creator.ParentGround.childCount);
            Assert.False(creator.GenerateGround);
            Assert.Equal(new Vector3(2 * 6.4f, 0f, -6.4f), creator.ParentGround.GetChild(4).position);
        }

        [Fact]
        public void ChunkRegionTestSavesTheChunksAndSpawnsThemAgainAfterRemoval()
        {
            // The test scene holds the Ingame world's engine and chunk manager beside the component.
            // The respawned chunks load one at a time through the save thread.
            string log = RunScene("DebugTest_ChunkRegion IngameWorld", 450, then: output => {
                for (int i = 0; i < 2000 && !output.ToString().EndsWith("Chunks spawned. Start saving!" + Environment.NewLine); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(1); }
                for (int i = 0; i < 100 && ChunkManagerMP.ListChunks.Values.Any(c => !c.VoxelsDone); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(1); }
            });
            Assert.Contains("Voxel-Engine: World saved successfully.", log);
            Assert.Contains("All chunks get destroyed now. Restart spawning", log);
            Assert.Equal(2, log.Split("Chunks spawned. Start saving!").Length - 1);
            // The regions the 15 chunks fall in were written, and the same 15 chunks are back.
            foreach (string region in new[] { "0,0,0", "-1,0,0", "0,-1,0", "0,0,-1", "-1,-1,0", "0,-1,-1" })
                Assert.True(File.Exists(DataFile(region + ".chunks")), region);
            Assert.Equal(15, ChunkManagerMP.ListChunks.Count);
            Assert.All(ChunkManagerMP.ListChunks.Values, c => Assert.True(c.VoxelsDone));
        }

        [Fact]
        public void BiomeTestForcesTheBiomeAndTeleportsItsEntityIntoTheDungeon()
        {
            WorldEntity entity = null;
            string log = RunScene("BiomeTest IngameWorld WorldEntity MultiplayerCameraChunkLoader", 3, obj => {
                BiomeTest test = obj.GetComponent<BiomeTest>();
                entity = test.MainEntity = obj.GetComponent<WorldEntity>();
                (test.ForcedBiome, test.BiomeX, test.BiomeY, test.DungeonID) = (EBiomes.Jungle, 2, 1, "406");
            }, then: _ => Host.Player.RunFrames(Host.Player.Execute("key F2")));
            Assert.Equal("BiomeTest_Jungle", Uniblocks.Engine.WorldName);
            Assert.Equal(EBiomes.Jungle, TalDoriaWorldGen.getBiomeAt(5, -3).BiomeType);
            Assert.Equal("2_1_406", entity.DungeonID);
            DungeonGeneratorBase dungeon = TalDoriaWorldGen.getBiomeAt(2, 1).tryGetDungeon("2_1_406");
            Assert.Equal(dungeon.HeightValue, entity.transform.position.y, 3);
            Assert.Contains("Biome at (2_1) is Jungle", log);
        }

        [Fact]
        public void CharacterTestHostsTheDebugSessionAndEquipsTheNamedItems()
        {
            // The test scene is the Ingame scene with the component, as hosting needs its screen.
            RunScene("CharacterTest Ingame", 1, obj => {
                CharacterTest test = obj.GetComponent<CharacterTest>();
                (test.ShowHead, test.EquipHead, test.ShowFeet, test.EquipFeet) = (true, "HelmetTest", false, "BootsTest");
            });
            global::Player player = Harness.RunUntilIngame();
            Host.Player.RunFrames(2);
            Assert.Equal("debug", GameVars.Session.WorldName);
            Assert.Equal(EPlayerClass.Knight, GameVars.Session.MyCharacter.Customization.MyClass);
            Assert.Equal("HelmetTest", player.Equipment.getEquipment(EEquipmentSlot.Head).ID);
            Assert.NotEqual("BootsTest", player.Equipment.getEquipment(EEquipmentSlot.Feet)?.ID);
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
