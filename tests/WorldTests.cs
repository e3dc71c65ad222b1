using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Uniblocks;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        static string WorldDir => Path.Combine(Application.persistentDataPath, Engine.WorldPath);

        static string Describe(WorldBiomeBase b) =>
            b.GetType() + " " + b.Level + " " + string.Join(",", Enumerable.Range(0, 4).Select(d => b.getEntranceCoord((EDirection)d)))
            + " " + string.Join(",", b.getDungeonIDList()) + " " + string.Join(",", b.HugeObjectsDefinitions.Select(h => h.ObjectID + "@" + h.Position));

        // Another world started the way StartSession starts one, with the given seed.
        static void RestartWorld(string name, int seed)
        {
            TalDoriaWorldGen.DeInit();
            Engine.SetWorldName(name);
            Engine.WorldSeed = seed;
            TalDoriaWorldGen.Init();
        }

        static Transform ActiveCycle() =>
            Enumerable.Range(0, DayNightCycle.Instance.transform.childCount).Select(i => DayNightCycle.Instance.transform.GetChild(i)).Single(t => t.gameObject.activeSelf);

        [Fact]
        public void SameSeedGivesSameBiomesEntrancesAndDungeons()
        {
            Harness.HostGame();
            int seed = TalDoriaWorldGen.WorldSeed;
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            Assert.IsType<WorldBiomeMiddleagesFarm>(home);
            Assert.True(Enumerable.Range(0, 4).All(d => home.hasEntranceAt((EDirection)d)));
            string[] first = { Describe(home), Describe(TalDoriaWorldGen.getBiomeAt(1, 0)), Describe(TalDoriaWorldGen.getBiomeAt(0, -2)) };
            Assert.NotEmpty(TalDoriaWorldGen.getBiomeAt(1, 0).getDungeonIDList());
            Assert.True(File.Exists(Path.Combine(WorldDir, "1_0.biome")));

            RestartWorld("Same", seed);
            Assert.Equal(first, new[] { Describe(TalDoriaWorldGen.getBiomeAt(0, 0)), Describe(TalDoriaWorldGen.getBiomeAt(1, 0)), Describe(TalDoriaWorldGen.getBiomeAt(0, -2)) });

            RestartWorld("Other", seed + 1);
            Assert.NotEqual(first, new[] { Describe(TalDoriaWorldGen.getBiomeAt(0, 0)), Describe(TalDoriaWorldGen.getBiomeAt(1, 0)), Describe(TalDoriaWorldGen.getBiomeAt(0, -2)) });
        }

        [Fact]
        public void ChunksAreGeneratedAroundThePlayerAndStreamedOutBehindIt()
        {
            global::Player p = Harness.HostGame();
            Index start = p.ChunkPosition;
            Chunk here = ChunkManagerMP.GetChunk(start.x, 0, start.z);
            Assert.True(here.VoxelsDone && !here.Fresh);
            Assert.Contains(here.VoxelData, v => v != 0);

            p.setPosition(p.Position + new Vector3(150f, 0f, 0f));
            Host.Player.RunFrames(150);
            Index moved = p.ChunkPosition;
            Assert.True(ChunkManagerMP.HasLoadedChunkAt(moved.x, 0, moved.z));
            Assert.Null(ChunkManagerMP.GetChunk(start.x - 3, 0, start.z));
        }

        [Fact]
        public void PoiSpawnersPopulateTheirChunk()
        {
            Harness.HostGame();
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            Assert.Contains(home.POIEntityDefinitions.Keys, k => k.EndsWith("_Mob0"));
            Assert.Contains(home.POIEntityDefinitions.Keys, k => k.EndsWith("_Chest0"));
            Assert.Single(Object.FindObjectsOfType<WorldChest>());
            Assert.True(home.IsDirty);
        }

        [Fact]
        public void EnteringAnAreaSetsItsSkyAndAnnouncesIt()
        {
            Harness.HostGame();
            Host.Player.RunFrames(50);
            Assert.Equal("MiddleAgesFarm", ActiveCycle().name);
            Assert.Contains("1", ScreenAnnouncement.Instance.ScreenText.text);
        }

        [Fact]
        public void WorldClockFollowsTheSkyAndTimeCanBeSet()
        {
            Harness.HostGame();
            float seconds = TalDoriaWorldGen.WorldSeconds, time = TalDoriaWorldGen.WorldTime;
            Host.Player.RunFrames(100);
            Assert.InRange(TalDoriaWorldGen.WorldSeconds - seconds, 100 * PlayerLoopRunner.FrameTime * 0.9f, 100 * PlayerLoopRunner.FrameTime * 1.1f);
            Assert.True(TalDoriaWorldGen.WorldTime > time);
            DayNightCycle.Instance.setTime(18, 30);
            Assert.Equal(18.5f, TalDoriaWorldGen.WorldTime, 2);
            Assert.Equal(18.5f, ActiveCycle().GetComponent<AzureSkyController>().Azure_Timeline, 2);
        }
    }
}
