/*
 * Tests the world layer through a hosted game: seeded biome generation, chunk streaming, POI
 * spawning, area entry, the world clock, passage teleporters, saving and loading, and chunk
 * transfer to a remote client. Describe turns a biome into a string, so two worlds compare by
 * equality. RestartWorld rebuilds generation under a new name and seed. SaveLeaveAndPlayAgain
 * saves, removes world.data, exits, waits for the exit's save to write world.data again, runs a
 * hook that edits the saved files, then plays. WaitForWorldData polls in real time because the
 * save thread does not run on frames.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Uniblocks;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// A property, so it is recomputed on every read and follows whatever Engine.WorldPath is
        /// at that moment.
        /// </summary>
        static string WorldDir => Path.Combine(Application.persistentDataPath, Engine.WorldPath);

        /// <summary>
        /// Holds the runtime type, the level, the entrances for directions 0 to 3, the dungeon IDs
        /// and each huge object as ID@position; equal strings mean the biomes agree on all of
        /// these.
        /// </summary>
        static string Describe(WorldBiomeBase b) =>
            b.GetType() + " " + b.Level + " " + string.Join(",", Enumerable.Range(0, 4).Select(d => b.getEntranceCoord((EDirection)d)))
            + " " + string.Join(",", b.getDungeonIDList()) + " " + string.Join(",", b.HugeObjectsDefinitions.Select(h => h.ObjectID + "@" + h.Position));

        // Another world started the way StartSession starts one, with the given seed.
        static void RestartWorld(string name, int seed)
        {
            // The generator is torn down first, and Init runs only after the name and the seed are
            // set.
            TalDoriaWorldGen.DeInit();
            Engine.SetWorldName(name);
            Engine.WorldSeed = seed;
            TalDoriaWorldGen.Init();
        }

        // The save thread writes world.data after the biomes it was handed before.
        static bool WaitForWorldData()
        {
            // At most 60 sleeps of 50 ms, about 3 s of wall time; Sleep rather than frames, since
            // the save thread runs apart from the frame loop.
            for (int i = 0; i < 60 && !File.Exists(Path.Combine(WorldDir, "world.data")); i++) System.Threading.Thread.Sleep(50);
            // Checked once more, so a file that appears after the last sleep still counts.
            return File.Exists(Path.Combine(WorldDir, "world.data"));
        }

        /// <summary>
        /// Single throws unless exactly one child of the cycle object is active; its name is
        /// compared with the biome's DayNightCycle value.
        /// </summary>
        static Transform ActiveCycle() =>
            Enumerable.Range(0, DayNightCycle.Instance.transform.childCount).Select(i => DayNightCycle.Instance.transform.GetChild(i)).Single(t => t.gameObject.activeSelf);

        // Biomes in a fixed order: a biome's entrances follow the neighbours that exist before it.
        static string[] Row() => new[] { Describe(TalDoriaWorldGen.getBiomeAt(0, 0)), Describe(TalDoriaWorldGen.getBiomeAt(1, 0)), Describe(TalDoriaWorldGen.getBiomeAt(2, 0)) };

        [Fact]
        public void SameSeedGivesSameBiomesEntrancesAndDungeons()
        {
            Harness.HostGame();
            int seed = TalDoriaWorldGen.WorldSeed;
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            Assert.IsType<WorldBiomeMiddleagesFarm>(home);
            Assert.True(Enumerable.Range(0, 4).All(d => home.hasEntranceAt((EDirection)d)));
            string hosted = Describe(home);
            // Hosting has already written the biome file for coordinates (1, 0).
            Assert.True(File.Exists(Path.Combine(WorldDir, "1_0.biome")));

            // A new world name with the hosted seed must reproduce the hosted home biome exactly.
            RestartWorld("Same1", seed);
            string[] first = Row();
            Assert.Equal(hosted, first[0]);
            // Guards against a vacuous comparison: the row includes at least one biome with
            // dungeons.
            Assert.NotEmpty(TalDoriaWorldGen.getBiomeAt(2, 0).getDungeonIDList());
            RestartWorld("Same2", seed);
            Assert.Equal(first, Row());
            // A seed one higher must change at least one of the three descriptions.
            RestartWorld("Other", seed + 1);
            Assert.NotEqual(first, Row());
        }

        [Fact]
        public void ChunksAreGeneratedAroundThePlayerAndStreamedOutBehindIt()
        {
            global::Player p = Harness.HostGame();
            Index start = p.ChunkPosition;
            Chunk here = ChunkManagerMP.GetChunk(start.x, 0, start.z);
            // The chunk under the player has finished its voxels and is no longer fresh.
            Assert.True(here.VoxelsDone && !here.Fresh);
            // At least one voxel is non-zero, so the chunk is not all empty.
            Assert.Contains(here.VoxelData, v => v != 0);

            // 150 units east; the 150 frames give streaming time to follow.
            p.setPosition(p.Position + new Vector3(150f, 0f, 0f));
            Host.Player.RunFrames(150);
            Index moved = p.ChunkPosition;
            Assert.True(ChunkManagerMP.HasLoadedChunkAt(moved.x, 0, moved.z));
            // The chunk three chunks west of the start, behind the move, has been unloaded.
            Assert.Null(ChunkManagerMP.GetChunk(start.x - 3, 0, start.z));
        }

        [Fact]
        public void PoiSpawnersPopulateTheirChunk()
        {
            // DevPlayer at the farm's camp: its tanner, mob and chest are tracked by the biome.
            global::Player p = Harness.HostGame("DevPlayer");
            // The biome returned is the nearest one that has the leather camp.
            WorldBiomeBase home = PoiTests.Visit(p, "POI_CampLeather");
            foreach (string spot in new[] { "_Mob0", "_Chest0", "_NPC0" })
                Assert.Contains(home.POIEntityDefinitions.Keys, k => k.EndsWith(spot));
            // Exactly one chest stands within 5 m of where the teleport left the player.
            Assert.Single(Object.FindObjectsOfType<WorldChest>(), c => Vector3.Distance(c.Position, p.Position) < 5f);
            Assert.Single(Object.FindObjectsOfType<NPC>(), n => n.name.StartsWith("MasterTanner"));
            // Spawning the POI's entities has marked the biome for saving.
            Assert.True(home.IsDirty);
        }

        [Fact]
        public void EnteringAnAreaSetsItsSkyAndAnnouncesIt()
        {
            global::Player p = Harness.HostGame();
            WorldBiomeBase east = TalDoriaWorldGen.getBiomeAt(1, 0);
            // BiomePosition's y is used as the world z; the player's height is kept.
            p.setPosition(new Vector3(east.BiomePosition.x + 40f, p.Position.y, east.BiomePosition.y + 192f));
            Host.Player.RunFrames(50);
            Assert.Equal(east.DayNightCycle.ToString(), ActiveCycle().name);
            string text = ScreenAnnouncement.Instance.ScreenText.text;
            // The announcement is coloured with the area's colour, written as a hex tag.
            Assert.Contains("#" + CUtils.ColorToHex((Color32)east.AreaColor), text);
            Assert.Contains(east.MinAreaDifficulty + " - " + east.MaxAreaDifficulty, text);
            // The raw key must not appear in the announcement.
            Assert.DoesNotContain(east.AreaNameKey, text);
        }

        [Fact]
        public void WorldClockFollowsTheSkyAndTimeCanBeSet()
        {
            Harness.HostGame();
            float seconds = TalDoriaWorldGen.WorldSeconds, time = TalDoriaWorldGen.WorldTime;
            Host.Player.RunFrames(100);
            // 100 frames must advance WorldSeconds by 100 frame times, within 10 percent either
            // way.
            Assert.InRange(TalDoriaWorldGen.WorldSeconds - seconds, 100 * PlayerLoopRunner.FrameTime * 0.9f, 100 * PlayerLoopRunner.FrameTime * 1.1f);
            Assert.True(TalDoriaWorldGen.WorldTime > time);
            DayNightCycle.Instance.setTime(18, 30);
            // 18 hours 30 minutes reads as 18.5; the active sky's timeline must match it to 2
            // decimals.
            Assert.Equal(18.5f, TalDoriaWorldGen.WorldTime, 2);
            Assert.Equal(18.5f, ActiveCycle().GetComponent<AzureSkyController>().Azure_Timeline, 2);
        }

        [Fact]
        public void PassageTeleporterTakesThePlayerIntoTheNextBiome()
        {
            global::Player p = Harness.HostGame();
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0), east = TalDoriaWorldGen.getBiomeAt(1, 0);
            Vector2 passage = home.getEntranceCoord(EDirection.East);
            // 1.5 units west of the east entrance, still inside the home biome, at height 0.
            EntityManager.TeleportEntityToWorld(p, passage - new Vector2(1.5f, 0f), 0f, home.RegionID);
            Host.Player.RunFrames(100);
            // Up to 600 further frames while the player is still loading.
            for (int i = 0; i < 600 && p.IsLoading; i++) Host.Player.RunFrames(1);
            WorldTeleporter tp = Object.FindObjectsOfType<WorldTeleporter>().OrderBy(t => Vector3.Distance(t.transform.position, p.Position)).First();
            // The nearest teleporter stands within 1 unit of the entrance in the x-z plane.
            Assert.InRange(Vector2.Distance(new Vector2(tp.transform.position.x, tp.transform.position.z), passage), 0f, 1f);

            // The startup tutorial's two messages are closed first: while they show the player is held.
            TutorialTests.CloseDialogs();
            // The value returned by Execute is added to 20 frames, so the F press plays out before
            // the checks.
            Host.Player.RunFrames(Host.Player.Execute("key F") + 20);
            Assert.Same(east, TalDoriaWorldGen.getBiomeFromPosition(p.Position));
            // The player arrives 3 to 4.5 units from the east biome's west entrance.
            Assert.InRange(Vector2.Distance(new Vector2(p.Position.x, p.Position.z), east.getEntranceCoord(EDirection.West)), 3f, 4.5f);
            // The arrival point has become the spawn point, at least along x.
            Assert.Equal(p.Position.x, p.SpawnPosition.x, 1);
        }

        [Fact]
        public void SaveWritesWorldBiomesChunksAndCharacter()
        {
            global::Player p = Harness.HostGame();
            // Gold is raised by 123 so the saved character differs from a new one.
            p.changeGold(123);
            // A biome file that can't be written (a folder stands at its path) leaves the other files to be saved.
            string blocked = Path.Combine(WorldDir, "0_0.biome");
            // Any existing home biome file is deleted first, since a directory can't be created
            // where a file stands.
            if (File.Exists(blocked)) File.Delete(blocked);
            Directory.CreateDirectory(blocked);
            // Return opens the chat; the single frame lets the input take focus before text is
            // typed.
            Host.Player.Execute("key Return");
            Host.Player.Frame();
            Host.Player.Execute("type ChatInput /save forced");
            Host.Player.Execute("key Return");
            Host.Player.RunFrames(10);
            Assert.Contains("Saved world!", WindowChat.Instance.TextMessages.text);
            Assert.True(WaitForWorldData());
            Assert.NotEmpty(Directory.GetFiles(WorldDir, "*.chunks"));
            Assert.NotEmpty(Directory.GetFiles(WorldDir, "*.biome"));
            // The character read back from the save holds the gold after the change.
            Assert.Equal(p.Gold, CharacterDatabase.Instance.LoadWorldCharacter(GameVars.Session.MyCharacter).Values.Gold);
        }

        [Fact]
        public void LeavingAndPlayingAgainRestoresWorldAndCharacter()
        {
            global::Player p = Harness.HostGame();
            // The player walks on the terrain, saves and leaves: Play puts it back where it stood.
            for (int i = 0; i < 6; i++) { Host.Player.RunFrames(70); if (p.TutorialMode) Host.Player.Execute("click BtnOK"); }
            Host.Player.RunFrames(Host.Player.Execute("hold W 30") + 10);
            Vector3 stood = p.Position;
            Index at = p.ChunkPosition;
            Chunk chunk = ChunkManagerMP.GetChunk(at.x, 0, at.z);
            // Voxel (0, 0, 0) is set to 7; it is read back further down as voxel index 0.
            chunk.SetVoxelSimple(0, 0, 0, 7);
            TalDoriaWorldGen.setWorldVar("visited", 3);
            DayNightCycle.Instance.setTime(20, 0);
            p.changeGold(55);
            uint gold = p.Gold;
            string dungeons = string.Join(",", TalDoriaWorldGen.getBiomeAt(1, 0).getDungeonIDList());
            // An empty hook: nothing is edited between leaving and playing again.
            p = SaveLeaveAndPlayAgain(() => { });

            Assert.Equal(gold, p.Gold);
            Assert.True(Vector3.Distance(stood, p.Position) < 0.1f, stood + " " + p.Position);
            Assert.Equal((ushort)7, ChunkManagerMP.GetChunk(at.x, 0, at.z).GetVoxelSimple(0));
            Assert.True(TalDoriaWorldGen.getWorldVarInt("visited", out int visited) && visited == 3);
            // The range allows for the clock running during the save, exit and load.
            Assert.InRange(TalDoriaWorldGen.WorldTime, 20f, 20.5f);
            Assert.Equal(dungeons, string.Join(",", TalDoriaWorldGen.getBiomeAt(1, 0).getDungeonIDList()));
        }

        // A world file as an older build of the game left it, where a class that it names has since been renamed.
        static void Rename(string file, string from, string to)
        {
            MemoryStream ms = SGDataManager.Instance.LoadSavegameData(Engine.WorldPath + file, Engine.WorldSeed);
            // Latin1 maps each byte to one char and back, so the non-text bytes of the data
            // survive the round trip.
            string data = System.Text.Encoding.Latin1.GetString(ms.ToArray());
            // The name must be present, otherwise the replacement would change nothing.
            Assert.Contains(from, data);
            // Both uses in this class swap a name for one of the same length.
            SGDataManager.Instance.SaveSavegameData(Engine.WorldPath + file, true, Engine.WorldSeed, new MemoryStream(System.Text.Encoding.Latin1.GetBytes(data.Replace(from, to))));
        }

        // Leaving saves the world; its files are written (world.data last) before meanwhile changes them.
        static global::Player SaveLeaveAndPlayAgain(System.Action meanwhile)
        {
            Harness.Typed("key Return", "type ChatInput /save", "key Return", "wait 60");
            // The save started by the chat command is waited for first, so its world.data is not
            // taken for the exit's.
            WaitForWorldData();
            // With the file gone, the wait after BtnExit sees only what the exit's save writes.
            File.Delete(Path.Combine(WorldDir, "world.data"));
            Host.Player.Execute("click BtnExit");
            Host.Player.RunFrames(100);
            Assert.True(WaitForWorldData());
            // Runs after the exit's save has finished, so its edits are what Play loads.
            meanwhile();
            Host.Player.Execute("click BtnPlay");
            return Harness.RunUntilIngame();
        }

        [Fact]
        public void ASavedBiomeWhoseClassOrDungeonGeneratorWasRenamedStillLoadsAndSaves()
        {
            global::Player p = Harness.HostGame("DevPlayer");
            // The home biome's dungeon list names a generator that is gone: the entry is dropped, and the biome saves again
            // once a visit to its POIs has changed it.
            p = CombatTests.Ready(SaveLeaveAndPlayAgain(() => Rename("0_0.biome", "DungeonGeneratorMiddleAgesBasic", "DungeonGeneratorMiddleAgesBasik")));
            WorldBiomeBase home = TalDoriaWorldGen.getBiomeAt(0, 0);
            // A snapshot of the POIs is visited in order, with the same 200 offset as Visit,
            // stopping once the biome is dirty.
            foreach (var poi in home.HugeObjectsDefinitions.ToList().TakeWhile(h => !home.IsDirty))
                PoiTests.Travel(p, "/biome tppoi " + (poi.ObjectID - 200));
            Assert.True(home.IsDirty);
            Assert.Contains("Saved world!", ChatTests.Say("/save forced"));
            // A forced save clears the dirty flag.
            Assert.False(home.IsDirty);

            // The home biome's class is gone: the biome is made afresh from the seed.
            string type = home.GetType().ToString();
            // The class name with its last character swapped for an underscore, the same length,
            // so no class by that name exists.
            p = SaveLeaveAndPlayAgain(() => Rename("0_0.biome", type, type.Substring(0, type.Length - 1) + "_"));
            Assert.NotNull(p);
            // The biome is rebuilt with its own class.
            Assert.Equal(type, TalDoriaWorldGen.getBiomeAt(0, 0).GetType().ToString());
        }

        [Fact]
        public void ACharacterSavedWithASkillThatIsGoneKeepsItsOtherSkills()
        {
            global::Player p = CombatTests.Ready(Harness.HostGame("DevPlayer"));
            ChatTests.Say("/pl levelup");
            Host.Player.Execute("click BtnOK");
            // The skill learned at level 2, saved after the default one, is cast once from the action bar and gains its XP.
            int slot = Enumerable.Range(0, 10).First(i => p.getActionBarData(i) == "sPal0");
            p.AdrenalineStat.CurrentValue = 50f;
            Host.Player.RunFrames(Host.Player.Execute("key Alpha" + (slot + 1)) + 5);
            uint xp = p.getSkill("Pal0").XPAmount;
            // The evade skill comes first, then Pal0.
            Assert.Equal(new[] { CGlobals.SKILL_NAMES_EVADE, "Pal0" }, Enumerable.Range(0, p.SkillCount).Select(i => p.getSkill(i).ID));
            Assert.True(xp > 0);
            // The character was saved by a build that had the default skill; this one has it no more.
            p = SaveLeaveAndPlayAgain(() => ((System.Collections.IDictionary)typeof(SkillDatabase).GetField("m_skills", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).GetValue(SkillDatabase.Instance)).Remove(CGlobals.SKILL_NAMES_EVADE));
            Assert.Equal(new[] { "Pal0" }, Enumerable.Range(0, p.SkillCount).Select(i => p.getSkill(i).ID));
            // The remaining skill keeps the XP it gained before the save.
            Assert.Equal(xp, p.getSkill("Pal0").XPAmount);
        }

        [Fact]
        public void ChunksAClientAsksForAreStreamedByTheServerAndRebuiltOnTheClient()
        {
            global::Player p = Harness.HostGame();
            // The password is hashed together with the random token, 7 in both places.
            var token = new RequestLoginToken { rndAuthToken = 7, ServerPassword = CUtils.ConvertMD5ToString(CUtils.CreateMD5(GameVars.Session.Password + "7")),
                MyCharacter = new DBCharacter(new CharacterCustomizationToken("Friend", ESpeciesGender.Male, Color.white, Color.white,
                    Color.white, Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false) };
            BoltConnection friend = BoltNetwork.ConnectRemoteClient(token);
            Host.Player.RunFrames(2);
            // Cleared, so only messages sent after this point are checked.
            friend.Outbox.Clear();
            // 40 chunks east of the player, beyond the loaded area.
            Index far = new Index(p.ChunkPosition.x + 40, 0, p.ChunkPosition.z);
            friend.ReceiveEvent(new EventReceiveChunk { ChunkPositions = new ChunkListToken { ChunkList = new[] { far } } });
            // The chunk's region file is looked up on the save thread before the chunk is generated.
            for (int i = 0; i < 200 && !friend.Outbox.OfType<UdpKit.UdpStreamData>().Any(); i++) { Host.Player.Frame(); System.Threading.Thread.Sleep(5); }

            Chunk chunk = ChunkManagerMP.GetChunk(far);
            // The server built the chunk only for sending: its voxels are done, no mesh is made
            // and it may time out.
            Assert.True(chunk.VoxelsDone && chunk.DisableMesh && chunk.EnableTimeout);
            byte[][] parts = friend.Outbox.OfType<UdpKit.UdpStreamData>().Where(d => d.Channel.Equals(MultiplayerGameManager.ChunkDataChannel)).Select(d => d.Data).ToArray();
            // A copy of the voxels, taken before the timeout unloads the chunk.
            ushort[] voxels = (ushort[])chunk.VoxelData.Clone();
            // Past the chunk timeout by 10 frames, so the unused chunk must be gone.
            Host.Player.RunFrames((int)(CGlobals.VOXELENGINE_CHUNK_TIMEOUT / PlayerLoopRunner.FrameTime) + 10);
            Assert.Null(ChunkManagerMP.GetChunk(far));

            // The client's side: a chunk spawned there asks the server for its data; the streamed parts rebuild it.
            SessionTests.JoinFriend(40, "remote invite"); // connected, still loading
            // Stops the chunk spawning around the client's player while the far chunk's reply is
            // awaited.
            ChunkManagerMP.StopSpawning = true; // the chunks around the client's player stay as they are: none takes the far one away
            Chunk asked = ChunkManagerMP.SpawnMeshlessChunk(far);
            bool Asked() => BoltNetwork.server.Outbox.OfType<EventReceiveChunk>().Any(e => ((ChunkListToken)e.ChunkPositions).ChunkList.Contains(far));
            // At most 600 frames for the request, which is queued after those for the chunks
            // around the player.
            for (int i = 0; i < 600 && !Asked(); i++) Host.Player.Frame(); // after the requests for the chunks around the player
            Assert.True(Asked());
            // The parts are fed in reverse order, so the rebuild must not depend on the order in
            // which they arrive.
            foreach (byte[] part in parts.Reverse()) BoltNetwork.server.ReceiveStream(MultiplayerGameManager.ChunkDataChannel, part);
            Host.Player.RunFrames(2);
            Assert.True(asked.VoxelsDone);
            // The client's copy matches the server's voxels exactly.
            Assert.Equal(voxels, asked.VoxelData);
        }
    }
}
