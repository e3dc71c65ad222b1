/*
 * xUnit facts that each start a hosted or booted game through Harness, drive one game behaviour by
 * chat commands, reflection or frame stepping, and assert its outcome. Private members are reached
 * with the Call helper or with GetField using NonPublic flags, so a renamed member or a changed
 * parameter count fails at run time rather than at compile time. Waits are loops with an iteration
 * cap, so a behaviour that never happens ends in a failed assertion instead of a hang. Random
 * outcomes are checked as ranges or spreads over many draws, not as exact values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Uniblocks;
using Xunit;

namespace Tests
{
    /// <summary>Single behaviours of the game's code (chat commands, dungeon mobs, gold drops, biome objects, the comparing tooltip, file loads, casts, POI chests, wall dungeons, chunk requests), each shown by one test.</summary>
    public class SlipTests2
    {
        // A method of the game's class T that no typed line reaches on its own (by name and parameter count).
        static object Call<T>(T target, string name, params object[] args) =>
            typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

        [Fact]
        public void SearchPagesEndAtTheLastFullPageAndListShowsNamesWithoutBrackets()
        {
            Harness.HostGame("DevPlayer");
            // Five masters fill page 0 only; ten ores fill pages 0 and 1.
            Assert.Contains("Page cannot be greater than [<b>0</b>]!", ChatTests.Say("/mob search Master 1"));
            // Pages count from 0, so ten ores on two pages make page 2 out of range, and the reply
            // names 1 as the highest page.
            Assert.Contains("Page cannot be greater than [<b>1</b>]!", ChatTests.Say("/item search Ore 2"));
            string list = ChatTests.Say("/list");
            Assert.Contains("DevPlayer", list);
            // The name must appear without brackets, so a list that wraps names in brackets fails
            // even though it still contains the name.
            Assert.DoesNotContain("[DevPlayer]", list);
        }

        [Fact]
        public void ACommandTypedInCapitalsDoesWhatItsNameSays()
        {
            global::Player dev = Harness.HostGame("DevPlayer");
            // The capitalised command is checked both by its reply and by the player's
            // invulnerable flag, so a reply with no state change still fails.
            Assert.Contains("You are now in god mode!", ChatTests.Say("/GOD"));
            Assert.True(dev.IsInvulnerable);
        }

        [Fact]
        public void PlXpAnswersTheXpLeftAfterItsLevelUps()
        {
            Harness.HostGame("DevPlayer");
            // Worked example: two level-ups use 600 of the 650 xp and leave 50; 50 of 1100 is
            // about 4.5%, which the reply shows as 5.
            Assert.Contains("The player has [<b>50</b>]/[<b>1100</b>] ([<b>5</b>]%). Player had [<b>2</b>] level up(s)", ChatTests.Say("/pl xp 650"));
        }

        [Fact]
        public void DungeonRoomMobsGetTheDifficultyTheyAreGiven()
        {
            Harness.HostGame();
            DungeonGeneratorBase dungeon = DungeonTests.SomeDungeon();
            // The dungeon mob is compared with one spawned straight from the database with the
            // same name, position, level, stage and factor, so equal health means the dungeon path
            // passes its value through unchanged.
            var m = (Mob)Call(dungeon, "spawnMob", 0f, 0f, "t", "SkeletonK1", EMobStage.Normal, 1f);
            Mob same = MobDatabase.Instance.SpawnMob("SkeletonK1", m.Position, m.Level, EMobStage.Normal, 1f, 0);
            Assert.Equal(same.HealthStat.Value, m.HealthStat.Value);
        }

        [Fact]
        public void GoldDropsFollowTheFactorWithASpread()
        {
            global::Player player = Harness.HostGame();
            Mob orc = MobDatabase.Instance.SpawnMob("OrcK1", player.Position + new Vector3(3, 0, 0), 1, EMobStage.Normal, 1f, 0);
            // Each call makes 50 drops and casts the first drop of each to ItemMoney, so a group
            // whose first drop is not money throws here.
            uint[] Gold(float factor) => Enumerable.Range(0, 50).Select(_ => ((ItemMoney)new DGMoneyDropGroup(factor).generateDrops(orc, player)[0].Item).Amount).ToArray();
            uint[] one = Gold(1f), ten = Gold(10f);
            // With a factor of ten, the sum of 50 drops must lie between 7 and 13 times the
            // factor-one sum; if factor one totals 1000, factor ten must total 7000 to 13000.
            Assert.InRange(ten.Sum(g => g), 7 * one.Sum(g => g), 13 * one.Sum(g => g));
            // At least two different amounts among the factor-ten drops, so a fixed amount per
            // drop fails.
            Assert.True(ten.Distinct().Count() > 1);
        }

        [Fact]
        public void BiomeObjectsAreRefusedOnPathsAndLiquidOnlyAndCutTreesGrow()
        {
            Harness.HostGame();
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            object Map(string name) => typeof(WorldBiomeBase).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(home);
            var (paths, liquid) = ((BiomePathMap)Map("MyPathMap"), (BiomeLiquidMap)Map("MyLiquidMap"));
            var rnd = new System.Random(5);
            // side is the biome width in raster cells; wrong counts sampled cells whose spawn
            // modifier disagrees with the maps, and trees counts cut trees placed.
            int side = CUtils.TransformChunkCoordToRasterCoord(TalDoriaWorldGen.BiomeSideSize), wrong = 0, trees = 0;
            for (int rx = 0; rx < side; rx++)
                for (int ry = 0; ry < side; ry++)
                {
                    float cx = CUtils.TransformRasterCoordToChunkCoord(rx), cz = CUtils.TransformRasterCoordToChunkCoord(ry), edge = 10f;
                    // Cells within 10 chunk units of any biome edge are left out of the modifier
                    // check.
                    bool inside = cx > edge && cz > edge && cx < TalDoriaWorldGen.BiomeSideSize - edge && cz < TalDoriaWorldGen.BiomeSideSize - edge;
                    // Only every fourth cell in each axis is sampled. Because > binds tighter than
                    // ==, a cell counts as wrong when "modifier above zero" equals "path or liquid
                    // here", that is, when objects may spawn on a path or on liquid, or may not
                    // spawn where there is neither.
                    if (inside && rx % 4 == 0 && ry % 4 == 0 && (float)Call(home, "getSpawnModifier", cx, cz, 0) > 0 == (paths.isPathAt(cx, cz) || liquid.isLiquidAt(cx, cz))) wrong++;
                    byte placed = home.trySpawnObject(rx, ry, rnd); // 0: nothing placed
                    if (placed != 0 && placed == (byte)Middleages.Prefabs.CutTreeA) trees++;
                }
            // Every cell is still offered to trySpawnObject, and at least one cut tree must be
            // placed.
            Assert.Equal(0, wrong);
            Assert.True(trees > 0);
        }

        [Fact]
        public void AnEquippedChestPieceIsComparedOnce()
        {
            global::Player player = Harness.HostGame();
            // The old chest piece is equipped and the new one goes to the backpack, so hovering
            // the new one has an equipped item to compare against.
            player.Equipment.addEquipment(new ItemEquipment("ChestOld", 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest));
            player.receiveItem(new CountedItem(new ItemEquipment("ChestNew", 0, 0, 1, EItemRarity.Common, EEquipmentSlot.Chest), 1), ECauseReason.Collected);
            // The cell is found by its object name, "Cell" followed by the backpack slot that
            // holds the new chest piece.
            UISlotInventory slot = Host.Player.FindActive("Cell" + player.Backpack.getItemSlot("ChestNew")).GetComponentInChildren<UISlotInventory>();
            slot.OnPointerEnter(new PointerEventData(EventSystem.current));
            Host.Player.RunFrames(10);
            // The hovered item's tooltip and the equipped one's beside it.
            Assert.Equal(2, Object.FindObjectsOfType<UITooltipCreaterBase>().Count(t => t.gameObject.activeSelf));
        }

        [Fact]
        public void EveryListenerOfAFileLoadGetsTheWholeFile()
        {
            Harness.Boot();
            SGDataManager data = BaseManager<SGDataManager>.Instance;
            data.SaveSavegameData("Worlds/t.biome", true, "key", new MemoryStream(new byte[] { 1, 2, 3 }));
            var got = new List<int>();
            // Each listener records how many bytes it reads, or -1 for a null stream. A three-byte
            // file gives 3, while a stream already read to its end gives 0.
            void Read(string path, MemoryStream ms, object o, bool first) => got.Add(ms == null ? -1 : ms.Read(new byte[8], 0, 8));
            object finished = typeof(SGDataManager).GetField("m_finishedLoadRequests", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(data);
            var queue = (List<SGDataManager.LoadRequest>)typeof(SGDataManager).GetField("m_loadRequests", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(data);
            // Two loads that meet in the queue, and a third asked for while the file is being read.
            lock (finished)
            {
                data.LoadSavegameDataAsync("Worlds/t.biome", "key", Read, null);
                data.LoadSavegameDataAsync("Worlds/t.biome", "key", Read, null);
                // Waits up to 200 × 5 ms, about one second, for the first two requests to leave
                // m_loadRequests before the third is made.
                for (int i = 0; i < 200 && queue.Count > 0; i++) System.Threading.Thread.Sleep(5);
                data.LoadSavegameDataAsync("Worlds/t.biome", "key", Read, null);
            }
            // Frames are pumped until three listener calls have arrived, at most 200 rounds.
            for (int i = 0; i < 200 && got.Count < 3; i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(5); }
            // Exactly three calls, each reading all three bytes.
            Assert.Equal(new[] { 3, 3, 3 }, got);
        }

        [Fact]
        public void DamageInterruptsACastWithACastTime()
        {
            global::Player player = CombatTests.Ready(Harness.HostGame());
            var skill = new LivingSkill("Slow") { CastTime = 1f };
            skill.SetParent(player);
            int used = 0;
            skill.OnSkillUsed += (s, a) => used++;
            Assert.True(skill.TryCast(player.Position + player.DirectionForward));
            // Frames covering 1.5 s outlast the 1 s cast time, so the first cast finishes and
            // fires OnSkillUsed once.
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            Assert.Equal(1, used);

            Mob orc = MobDatabase.Instance.SpawnMob("OrcK1", player.Position + new Vector3(2, 0, 0), 5, EMobStage.Normal, 1f, 0);
            // The orc is frozen, so the only hit on the player is the one dealt below.
            orc.IsFreezed = true;
            // Evade and parry at zero make the direct weapon hit land.
            foreach (EStatType t in new[] { EStatType.Evade, EStatType.Parry }) ((ModifiableStat)player.getStat(t)).BaseValue = 0f;
            Assert.True(skill.TryCast(player.Position + player.DirectionForward));
            float hp = player.HealthStat.CurrentValue;
            orc.addWeaponDamageToEntity(player, 1f);
            Assert.True(player.HealthStat.CurrentValue < hp);
            Assert.False(skill.IsCasting);
            Host.Player.RunFrames((int)(1.5f / PlayerLoopRunner.FrameTime));
            // Still one after another 1.5 s, so the interrupted cast never fires.
            Assert.Equal(1, used);
        }

        [Fact]
        public void APoiChestRollsItsSpawnChanceOnce()
        {
            Harness.HostGame();
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            for (int i = 0; i < 100; i++)
                Call(home, "spawnPOIChest", EChestType.DefaultSilver, new Vector3(10, 0, 10), 0f, "SlipChest" + i, 0.25f);
            int failed = home.POIEntityDefinitions.Count(p => p.Key.Contains("SlipChest") && p.Value.State == -1);
            Assert.InRange(failed, 60, 90);
        }

        [Fact]
        public void WallDungeonsArePlacedAlongTheWallInsideTheBiome()
        {
            Harness.HostGame();
            WorldBiomeBase biome = TalDoriaWorldGen.getBiomeAt(0, 0);
            var rnd = new System.Random(9);
            // Positions may lie 0.5 below min, from 9.25 up to the side size minus 9.75.
            float min = 9.75f, max = TalDoriaWorldGen.BiomeSideSize - min;
            for (int i = 0; i < 8; i++)
            {
                int count = biome.HugeObjectsDefinitions.Count;
                // The direction cycles through the first four EDirection values, each used twice
                // over the eight calls.
                Call(biome, "spawnWallDungeon", rnd, new DungeonGeneratorMiddleAgesCave("Area.Dungeon.Middleages.BanditCave", new[] { "Cave1A", "Cave2A", "Cave3A" }), (EDirection)(i % 4));
                // Each call must add exactly one huge object, and its position is read from the
                // last entry.
                Assert.Equal(count + 1, biome.HugeObjectsDefinitions.Count);
                Vector2 at = biome.HugeObjectsDefinitions.Last().Position;
                Assert.InRange(at.x, min - 0.5f, max);
                Assert.InRange(at.y, min - 0.5f, max);
            }
        }

        [Fact]
        public void AChunkRequestTheServerNeverAnswersTimesOut()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            SessionTests.JoinFriend(40, "remote invite"); // connected to the friend's server, still loading
            ChunkManagerMP.StopSpawning = true; // only the request's timeout may take the chunk away
            Chunk asked = ChunkManagerMP.SpawnMeshlessChunk(new Index(40, 0, 0));
            // The friend's server never sees this request: it leaves the outbox before the other machine reads it.
            bool Asked() => BoltNetwork.server.Outbox.OfType<EventReceiveChunk>().Any(e => ((ChunkListToken)e.ChunkPositions).ChunkList.Contains(new Index(40, 0, 0)));
            // Up to 600 frames for the chunk request to show up in the server outbox.
            for (int i = 0; i < 600 && !Asked(); i++) PlayerLoopRunner.RunFrame();
            BoltNetwork.server.Outbox.RemoveAll(o => o is EventReceiveChunk e && ((ChunkListToken)e.ChunkPositions).ChunkList.Contains(new Index(40, 0, 0)));
            Assert.True(asked != null);
            // Sleeps past the request timeout with a 200 ms margin.
            System.Threading.Thread.Sleep((int)(CGlobals.VOXELENGINE_REQUEST_TIMEOUT * 1000) + 200);
            for (int i = 0; i < 1000 && asked != null; i++) Host.Player.Frame(); // the timed-out requests are let go a few a frame
            // The local is never reassigned, so this passes only if the chunk object itself
            // compares equal to null once it is taken away.
            Assert.True(asked == null);
        }
    }
}
