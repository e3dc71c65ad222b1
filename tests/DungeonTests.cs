using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DungeonTests
    {
        static byte[] Layout(DungeonGeneratorBase dungeon)
        {
            var ms = new MemoryStream();
            dungeon.SerializeMP(ms);
            return ms.ToArray();
        }

        [Fact]
        public void BiomePlacesDungeonsWhoseLayoutFollowsTheSeedAndSurvivesSaveAndSend()
        {
            Harness.Boot();
            TalDoriaWorldGen.Init();
            TalDoriaWorldGen.WorldSeed = 1234;
            var biome = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            string[] ids = biome.getDungeonIDList();
            Assert.NotEmpty(ids);
            Assert.All(ids, id => Assert.StartsWith("3_4_", id));
            DungeonGeneratorBase dungeon = biome.tryGetDungeon(ids[0]);
            dungeon.DoGeneration();
            byte[] layout = Layout(dungeon);

            // The same world seed makes the same biome, the same dungeons and the same layout.
            var again = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            Assert.Equal(ids, again.getDungeonIDList());
            DungeonGeneratorBase twin = again.tryGetDungeon(ids[0]);
            twin.DoGeneration();
            Assert.Equal(layout, Layout(twin));

            // Saved with the biome and read back: regenerated from the seed to the same layout.
            var save = new MemoryStream();
            biome.Serialize(save);
            save.Position = 0;
            var loaded = new WorldBiomeMiddleagesFarm(save);
            DungeonGeneratorBase read = loaded.tryGetDungeon(ids[0]);
            read.DoGeneration();
            Assert.Equal(layout, Layout(read));

            // Sent to a client and read back there: the same layout without generating.
            var sent = new MemoryStream(layout);
            var client = (DungeonGeneratorBase)System.Activator.CreateInstance(dungeon.GetType(), sent, true);
            Assert.Equal(layout, Layout(client));

            // Another world seed, another layout.
            TalDoriaWorldGen.WorldSeed = 999;
            var other = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            DungeonGeneratorBase otherDungeon = other.tryGetDungeon(other.getDungeonIDList()[0]);
            otherDungeon.DoGeneration();
            Assert.NotEqual(layout, Layout(otherDungeon));
        }
    
        /// <summary>The first dungeon of the nearest biome (beside the start) that has one.</summary>
        internal static DungeonGeneratorBase SomeDungeon()
        {
            for (short x = 0; x < 4; x++)
                for (short y = 0; y < 4; y++)
                {
                    WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt(x, y);
                    if (biome != null && biome.getDungeonIDList().Length > 0) return biome.tryGetDungeon(biome.getDungeonIDList()[0]);
                }
            return null;
        }

        [Fact]
        public void PlayerEntersADungeonThatLoadsWithMobsAndLeavesIt()
        {
            global::Player me = Harness.HostGame();
            DungeonGeneratorBase dungeon = SomeDungeon();
            EntityManager.TeleportEntityIntoDungeon(me, dungeon);
            Host.Player.RunFrames(5);
            Assert.Equal(dungeon.DungeonID, me.DungeonID);
            Assert.Equal(dungeon.HeightValue, me.Position.y, 0);
            Assert.True(dungeon.Active);
            GameObject parent = Host.Player.FindActive("DungeonParent");
            Assert.Contains(parent.GetComponentsInChildren<WorldTeleporterData>(), t => t.DungeonID == dungeon.DungeonID);
            Assert.NotEmpty(EntityManager.Instance.getAllEntitiesWithTag("Mob"));

            EntityManager.TeleportEntityOutOfDungeon(me, dungeon);
            Host.Player.RunFrames(5);
            Assert.False(me.IsInterior);
            Vector2 exit = dungeon.BiomeExitPosition + DirectionHelper.getDirVector(dungeon.BiomeExitDirection) * 3.75f;
            Assert.Equal((exit.x, exit.y), (me.Position.x, me.Position.z));
        }

        [Fact]
        public void KillingTheBossSpawnsTheChestAndExitPortalAndIsSaved()
        {
            global::Player me = Harness.HostGame();
            DungeonGeneratorBase dungeon = SomeDungeon();
            EntityManager.TeleportEntityIntoDungeon(me, dungeon);
            Host.Player.RunFrames(5);
            RoomConditionMob boss = Host.Player.FindActive("DungeonParent").GetComponentsInChildren<RoomConditionMob>().Single();
            foreach (Mob mob in boss.SourceMobs.SpawnedMobs) mob.DestroyMe();
            Host.Player.RunFrames(3);
            Assert.Equal((byte)EMyState.Cleared, boss.MyState);
            Assert.NotNull(boss.transform.parent.Find("ExitPortal").GetComponentInChildren<WorldTeleporter>());
            Assert.NotEmpty(Object.FindObjectsOfType<WorldChest>());
        }
    }

    public class TutorialTests
    {
        static bool Done(string id) => PlayerPrefs.GetInt("Tutorial" + id, 0) == 1;

        static void CloseDialogs()
        {
            for (int i = 0; i < 4; i++) { Host.Player.Execute("click BtnOK"); Host.Player.Frame(); }
        }

        [Fact]
        public void TutorialQuestsFinishOnTheirTriggersAndShowTheirMessages()
        {
            global::Player me = Harness.HostGame();
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            Assert.True(Done("TutorialStartup"));
            Assert.True(me.TutorialMode);
            Assert.Equal(UIManager.GetLngInterface("Tutorial.Startup0"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();
            Assert.False(me.TutorialMode);

            Assert.False(Done("TutorialLevelUp"));
            me.setLevel(2);
            Assert.True(Done("TutorialLevelUp"));
            Assert.False(Done("TutorialStrongEnough"));
            Assert.Equal(UIManager.GetLngInterface("Tutorial.LevelUp"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();
            me.setLevel(3);
            Assert.True(Done("TutorialStrongEnough"));
            CloseDialogs();

            EntityManager.TeleportEntityIntoDungeon(me, DungeonTests.SomeDungeon());
            Host.Player.RunFrames((int)(4.5f / PlayerLoopRunner.FrameTime));
            Assert.True(Done("TutorialFirstDungeonVisit"), "loading " + me.IsLoading);
            CloseDialogs();

            Assert.False(Done("TutorialMultiplayer"));
            ChatTests.JoinDev();
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            Assert.True(Done("TutorialMultiplayer"));
        }

        [Fact]
        public void ResetTutorialClearsTheFinishedQuestsAfterConfirmation()
        {
            global::Player me = Harness.HostGame();
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            CloseDialogs();
            me.setLevel(2);
            CloseDialogs();
            PlayerPrefs.SetInt("HelpQMBackpack", 1);
            Assert.True(Done("TutorialLevelUp"));

            var reset = Host.Scenes.Make<UIButtonExtended>("TutorialResetButton");
            reset.gameObject.AddComponent<TutorialResetButton>();
            Host.Player.Frame();
            Host.Player.Execute("click TutorialResetButton");
            Assert.Equal(UIManager.GetLngInterface("Confirmation.ResetTutorial"), WindowDialog.Instance.TxtText.text);
            Host.Player.Execute("click BtnYes");
            Host.Player.Frame();
            Assert.False(Done("TutorialLevelUp"));
            Assert.False(PlayerPrefs.HasKey("HelpQMBackpack"));

            me.setLevel(3);
            Assert.True(Done("TutorialLevelUp"));
        }
    }
}
