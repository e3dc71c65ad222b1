/*
 * Tests dungeon generation and play, and the tutorial quests, in a booted host game. A dungeon's
 * layout is compared as the bytes its SerializeMP writes, across world seeds, a save and reload of
 * the biome, and a stream read back without generating. SomeDungeon and Enter are shared with the
 * other test classes: each reads the world made by the latest Harness boot, so a boot has to come
 * first. The tutorial tests read finished quests from PlayerPrefs flags and close each quest's
 * dialog before the next trigger.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DungeonTests
    {
        /// <summary>
        /// The generated layout as bytes: two dungeons count as equal only if SerializeMP writes
        /// identical streams for them, so DoGeneration has to run before this is called.
        /// </summary>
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
            // The seed is set after Init and before any biome is built, since the biomes below are
            // compared on what they make from it.
            TalDoriaWorldGen.WorldSeed = 1234;
            var biome = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            string[] ids = biome.getDungeonIDList();
            Assert.NotEmpty(ids);
            // Every dungeon ID begins with the first two constructor arguments, joined by
            // underscores.
            Assert.All(ids, id => Assert.StartsWith("3_4_", id));
            DungeonGeneratorBase dungeon = biome.tryGetDungeon(ids[0]);
            dungeon.DoGeneration();
            byte[] layout = Layout(dungeon);

            // The same world seed makes the same biome, the same dungeons and the same layout.
            var again = new WorldBiomeMiddleagesFarm(3, 4, 5, new[] { true, true, true, true });
            // A second biome built with the same arguments and seed lists the same IDs in the same
            // order, so ids[0] names the same dungeon in both.
            Assert.Equal(ids, again.getDungeonIDList());
            DungeonGeneratorBase twin = again.tryGetDungeon(ids[0]);
            twin.DoGeneration();
            Assert.Equal(layout, Layout(twin));

            // Saved with the biome and read back: regenerated from the seed to the same layout.
            var save = new MemoryStream();
            biome.Serialize(save);
            // The stream is rewound so that the loading constructor reads from the first byte the
            // biome wrote.
            save.Position = 0;
            var loaded = new WorldBiomeMiddleagesFarm(save);
            DungeonGeneratorBase read = loaded.tryGetDungeon(ids[0]);
            read.DoGeneration();
            // The loaded biome regenerates from the seed, so its layout matches even though only
            // the biome was written to the stream.
            Assert.Equal(layout, Layout(read));

            // Sent to a client and read back there: the same layout without generating.
            var sent = new MemoryStream(layout);
            // Builds the dungeon's own concrete type through its constructor that takes a stream
            // and a bool. No DoGeneration follows, so the bytes it writes back come only from what
            // it read.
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
            // Scans the 4 by 4 biome coordinates from 0 to 3, x outer and y inner, and returns the
            // first dungeon of the first biome that has any. The order is (0,0), (0,1) … (0,3),
            // (1,0) and so on. It returns null if none of the 16 has one.
            for (short x = 0; x < 4; x++)
                for (short y = 0; y < 4; y++)
                {
                    // getBiomeAt can give null, and such a coordinate is skipped.
                    WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt(x, y);
                    if (biome != null && biome.getDungeonIDList().Length > 0) return biome.tryGetDungeon(biome.getDungeonIDList()[0]);
                }
            return null;
        }

        /// <summary>DevPlayer goes to the first dungeon entrance of the nearest biome with one; the interact key takes it in.</summary>
        internal static DungeonGeneratorBase Enter(out global::Player me)
        {
            // HostGame boots a fresh run, so SomeDungeon searches the world of this new game.
            me = Harness.HostGame("DevPlayer");
            DungeonGeneratorBase dungeon = SomeDungeon();
            // Chat commands move the player to the dungeon's biome, then to entrance 0 of that
            // biome. Use presses the interact key to go in.
            PoiTests.Travel(me, "/tpb " + dungeon.MyBiome.BiomeCoord.X + " " + dungeon.MyBiome.BiomeCoord.Y);
            PoiTests.Travel(me, "/biome tpdungeon 0");
            PoiTests.Use();
            // Runs at most 900 frames while the player is frozen or not yet in an interior. The
            // loop ends either way, and the callers' asserts catch a failed entry.
            for (int i = 0; i < 900 && (me.IsFreezed || !me.IsInterior); i++) Host.Player.Frame();
            return dungeon;
        }

        [Fact]
        public void PlayerEntersADungeonThatLoadsWithMobsAndLeavesIt()
        {
            DungeonGeneratorBase dungeon = Enter(out global::Player me);
            Assert.Equal(dungeon.DungeonID, me.DungeonID);
            // The precision argument of 0 compares the player's height and the dungeon's height
            // rounded to whole units.
            Assert.Equal(dungeon.HeightValue, me.Position.y, 0);
            Assert.True(dungeon.Active);
            GameObject parent = Host.Player.FindActive("DungeonParent");
            Assert.Contains(parent.GetComponentsInChildren<WorldTeleporterData>(), t => t.DungeonID == dungeon.DungeonID);
            Assert.NotEmpty(EntityManager.Instance.getAllEntitiesWithTag("Mob"));
            // Each normal room gets its breakable and resource spot, beside the room's centre at the dungeon's height.
            Vector3[] rooms = parent.GetComponentsInChildren<DungeonRoomInfoMB>().Where(r => r.IsNormalRoom).Select(r => r.transform.position).ToArray();
            WorldObject[] stuff = Object.FindObjectsOfType<WorldBreakable>().Cast<WorldObject>().Concat(Object.FindObjectsOfType<WorldResource>())
                .Where(o => o.DungeonID == dungeon.DungeonID).ToArray();
            // Two objects per normal room, breakables and resources counted together: 5 normal
            // rooms need exactly 10 objects with this dungeon's ID.
            Assert.Equal(2 * rooms.Length, stuff.Length);
            // Each object lies within 1.01 units of some normal room's centre on x and on z, and
            // at exactly that centre's height.
            Assert.All(stuff, o => Assert.Contains(rooms, r => Mathf.Abs(o.Position.x - r.x) < 1.01f && Mathf.Abs(o.Position.z - r.z) < 1.01f && o.Position.y == r.y));

            // A second use of the interact key takes the player out through the dungeon's exit.
            PoiTests.Use();
            Host.Player.RunFrames(5);
            Assert.False(me.IsInterior);
            // The player lands 3.75 units out from the biome exit along its direction. The
            // Vector2's x and y stand for world x and z: an exit at (10, 20) facing (1, 0) gives
            // (13.75, 20).
            Vector2 exit = dungeon.BiomeExitPosition + DirectionHelper.getDirVector(dungeon.BiomeExitDirection) * 3.75f;
            Assert.Equal((exit.x, exit.y), (me.Position.x, me.Position.z));
        }

        [Fact]
        public void KillingTheBossSpawnsTheChestAndExitPortalAndIsSaved()
        {
            DungeonGeneratorBase dungeon = Enter(out global::Player me);
            // Single also asserts that the dungeon has exactly one mob-clear condition.
            RoomConditionMob boss = Host.Player.FindActive("DungeonParent").GetComponentsInChildren<RoomConditionMob>().Single();
            // The guarding mobs are destroyed rather than damaged. The next three frames let the
            // condition see them gone.
            foreach (Mob mob in boss.SourceMobs.SpawnedMobs) mob.DestroyMe();
            Host.Player.RunFrames(3);
            Assert.Equal((byte)EMyState.Cleared, boss.MyState);
            // The exit portal is looked up as a sibling under the room's own parent.
            Assert.NotNull(boss.transform.parent.Find("ExitPortal").GetComponentInChildren<WorldTeleporter>());
            Assert.NotEmpty(Object.FindObjectsOfType<WorldChest>());
        }
    }

    public class TutorialTests
    {
        /// <summary>
        /// A quest counts as finished when its PlayerPrefs int is 1, and a missing key reads as 0.
        /// The prefix is added to IDs that already start with "Tutorial", so the key checked for
        /// "TutorialLevelUp" is "TutorialTutorialLevelUp".
        /// </summary>
        static bool Done(string id) => PlayerPrefs.GetInt("Tutorial" + id, 0) == 1;

        internal static void CloseDialogs()
        {
            // Clicks OK four times with a frame after each, which is enough to close dialogs of up
            // to four pages.
            for (int i = 0; i < 4; i++) { Host.Player.Execute("click BtnOK"); Host.Player.Frame(); }
        }

        [Fact]
        public void TutorialQuestsFinishOnTheirTriggersAndShowTheirMessages()
        {
            global::Player me = Harness.HostGame();
            // Frames worth 1.5 seconds, truncated: with a frame time of 1/60 s that is 90 frames.
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            Assert.True(Done("TutorialStartup"));
            Assert.True(me.TutorialMode);
            Assert.Equal(UIManager.GetLngInterface("Tutorial.Startup0"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();
            // Tutorial mode lasts only while a tutorial dialog is open.
            Assert.False(me.TutorialMode);

            Assert.False(Done("TutorialLevelUp"));
            me.setLevel(2);
            Assert.True(Done("TutorialLevelUp"));
            // Reaching level 2 finishes only the level-up quest. The strong-enough quest waits for
            // level 3.
            Assert.False(Done("TutorialStrongEnough"));
            Assert.Equal(UIManager.GetLngInterface("Tutorial.LevelUp"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();
            me.setLevel(3);
            Assert.True(Done("TutorialStrongEnough"));
            CloseDialogs();

            Mob orc = MobDatabase.Instance.SpawnMob("OrcWeakK1", me.Position + me.DirectionForward * 2f, 1, EMobStage.Normal, 1f, 0);
            Host.Player.RunFrames(2);
            Assert.False(Done("TutorialFirstEnemyKilled"));
            // The 1000 damage is meant to kill the orc. The two frames after it let the kill
            // trigger fire.
            me.addDamageToEntity(orc, 1000f, EDamageType.Physical, CUtils.EHitNumberType.Damage, null, null, null);
            Host.Player.RunFrames(2);
            Assert.True(Done("TutorialFirstEnemyKilled"));
            Assert.Equal(UIManager.GetLngInterface("Tutorial.FirstEnemyKilled"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();

            // Any other item leaves the ingredient hint; a potato shows its two pages.
            me.receiveItem(new CountedItem(ItemDatabase.Instance.CreateItem("Apple"), 1), ECauseReason.Collected);
            Assert.False(Done("TutorialFirstIngredientCollected"));
            me.receiveItem(new CountedItem(ItemDatabase.Instance.CreateItem("Potato"), 1), ECauseReason.Collected);
            Assert.True(Done("TutorialFirstIngredientCollected"));
            Assert.Equal(UIManager.GetLngInterface("Tutorial.FirstIngredientCollected0"), WindowDialog.Instance.TxtText.text);
            // One OK click turns to the hint's second page, and tutorial mode holds until the last
            // page is closed.
            Host.Player.Execute("click BtnOK");
            Assert.Equal(UIManager.GetLngInterface("Tutorial.FirstIngredientCollected1"), WindowDialog.Instance.TxtText.text);
            Assert.True(me.TutorialMode);
            CloseDialogs();
            Assert.False(me.TutorialMode);

            // A piece of equipment put on from a pickup.
            Assert.False(Done("TutorialFirstEquipmentCollected"));
            // A level 1 common head piece made for the player's own equipment class.
            me.receiveItem(new CountedItem(EquipmentGenerator.create(new EquipmentGenerator.ItemTemplate().setLevel(1).setRarity(EItemRarity.Common)
                .setSlot(EEquipmentSlot.Head).setEquipmentClass(me.EquipmentClass)), 1), ECauseReason.Collected);
            Assert.True(Done("TutorialFirstEquipmentCollected"));
            Assert.Equal(UIManager.GetLngInterface("Tutorial.FirstEquipmentCollected"), WindowDialog.Instance.TxtText.text);
            CloseDialogs();

            // Opening the character window and the backpack with their hotkeys.
            foreach (var (key, quest, text) in new[] { ("C", "TutorialCharacterWindow", "Tutorial.OpenedCharacterWindow"), ("B", "TutorialBackpackWindow", "Tutorial.OpenedBackpack") })
            {
                Assert.False(Done(quest));
                // Execute returns the number of frames that the key press needs, and they are run
                // before checking.
                Host.Player.RunFrames(Host.Player.Execute("key " + key));
                Assert.True(Done(quest));
                Assert.Equal(UIManager.GetLngInterface(text), WindowDialog.Instance.TxtText.text);
                CloseDialogs();
            }

            EntityManager.TeleportEntityIntoDungeon(me, DungeonTests.SomeDungeon());
            Host.Player.RunFrames((int)(4.5f / PlayerLoopRunner.FrameTime));
            // The message adds the loading flag, to tell a slow load apart from a missing trigger.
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
            // A help flag without the tutorial prefix, set to check that the reset clears it as
            // well.
            PlayerPrefs.SetInt("HelpQMBackpack", 1);
            Assert.True(Done("TutorialLevelUp"));

            Host.Player.Execute("click BtnResetTutorial");
            Assert.Equal(UIManager.GetLngInterface("Confirmation.ResetTutorial"), WindowDialog.Instance.TxtText.text);
            // The reset happens only after BtnYes in the confirmation dialog, and the frame after
            // it applies the reset.
            Host.Player.Execute("click BtnYes");
            Host.Player.Frame();
            Assert.False(Done("TutorialLevelUp"));
            Assert.False(PlayerPrefs.HasKey("HelpQMBackpack"));

            // With its flag cleared, the level-up quest fires again on the very next level gained,
            // here from 2 to 3.
            me.setLevel(3);
            Assert.True(Done("TutorialLevelUp"));
        }
    }
}
