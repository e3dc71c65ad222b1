/*
 * Drives whole game sessions and checks their observable results: a dedicated server started as
 * its own process, hosting through a Steam lobby or plain UDP, invites, leaving a game, remote
 * clients joining and being refused, chunk and game data streaming, and the session object with
 * distance scoping. Most tests script the running game with text lines ("click", "type", "wait",
 * "remote …") through Harness.Typed and read the captured log, so many asserts are on log text.
 * JoinFriend is shared by the client-side tests: it boots, makes a character and joins a friend's
 * lobby. Two tests instead start the game as a separate dotnet process and feed the same lines on
 * its standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        [Fact]
        public void BatchmodeStartsDedicatedServerAndSavesItsWorld()
        {
            // A new directory per run, passed on through GAME_DATA_PATH, so the server does not
            // find worlds from earlier runs.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // The assembly path comes first so dotnet runs it; the rest are the game's arguments
            // for batch mode, world W and password P.
            foreach (string a in new[] { typeof(Host.Program).Assembly.Location, "-batchmode", "-world", "W", "-pw", "P" }) start.ArgumentList.Add(a);
            start.Environment["GAME_DATA_PATH"] = data;
            var log = new StringBuilder();
            using (Process host = Process.Start(start))
            {
                // Standard error arrives on another thread while this thread appends standard
                // output, hence the lock on log.
                host.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
                host.BeginErrorReadLine();
                host.StandardInput.WriteLine("wait 9100"); // past the 5 minute autosave
                host.StandardInput.WriteLine("wait 3000"); // the IO thread writes it while the server runs on
                // Closing standard input marks the end of the scripted commands.
                host.StandardInput.Close();
                // If the server hangs, the timer kills the process tree after 30 seconds so
                // ReadLine returns null and the loop ends.
                using var guard = new System.Threading.Timer(_ => host.Kill(true), null, 30000, -1);
                // Reads standard output until the "World saved" line or the end of the stream; the
                // matching line itself is not appended to the log.
                for (string line; (line = host.StandardOutput.ReadLine()) != null && !line.Contains("World saved");)
                    lock (log) log.AppendLine(line);
                string saved = Path.Combine(data, "Worlds", "W", "world.data");
                // Polls up to 100 times 50 ms, that is 5 seconds, for the file.
                for (int i = 0; i < 100 && !File.Exists(saved); i++) System.Threading.Thread.Sleep(50); // written by the IO thread
                // The server would keep running after the script, so it is killed once the save
                // has been seen.
                host.Kill(true);
            }
            string text = log.ToString();
            Assert.Contains("Started server", text);
            Assert.Contains("OnHostConnected", text);
            // Any exception text on either output fails the run.
            Assert.DoesNotContain("Exception", text);
            Assert.True(File.Exists(Path.Combine(data, "Worlds", "W", "seed")));
            Assert.True(File.Exists(Path.Combine(data, "Worlds", "W", "world.data")));
        }

        [Fact]
        public void PlayHostsThroughSteamLobbyAndSpawnsControlledPlayer()
        {
            global::Player player = Harness.HostGame();

            Assert.NotNull(player);
            Assert.True(BoltNetwork.isServer);
            Assert.True(GameVars.Session.IsIngame);
            Assert.True(player.GetComponent<BoltEntity>().hasControl);
            Assert.Same(player, EntityManager.getCurrentPlayer());
            Assert.True(SceneManager.GetSceneByName("Ingame").isLoaded);
            Assert.True(SceneManager.GetSceneByName("IngameMenu").isLoaded);
            Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
            Assert.False(LoadingScreen.WaitForLoading);
            // The hosted session carries a six-character invite code.
            Assert.Equal(6, GameVars.Session.InviteCode.Length);
        }

        [Fact]
        public void LobbyFailureOffersLocalGameThatHostsWithoutSteam()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            // Offline makes the lobby creation fail; the finally block resets it so later tests
            // get Steam back.
            Steamworks.SteamSettings.Offline = true;
            try
            {
                Host.Player.Execute("click BtnPlay");
                // Gives the failed lobby attempt time to end with the error box on the character
                // choice screen.
                Host.Player.RunFrames(200);
                Assert.False(BoltNetwork.isRunning);
                Assert.True(SceneManager.GetSceneByName("CharacterChoice").isLoaded);
                Host.Player.Execute("click BtnOK");      // the error box: Error.LobbyCreationFailed
                Host.Player.RunFrames(2);
                Host.Player.Execute("click BtnYes");     // Confirmation.CreateALocalGame
                global::Player player = null;
                string log = Harness.Logged(() => { player = Harness.RunUntilIngame(); Host.Player.RunFrames(30); });
                Assert.DoesNotContain("Exception", log);
                Assert.NotNull(player);
                Assert.True(BoltNetwork.isServer);
                // The local game must not create a Steam peer or a lobby.
                Assert.False(SteamPeer.hasInstance);    // plain UDP, no Steam peer
                Assert.Null(SteamHub.LobbyActive);
            }
            finally { Steamworks.SteamSettings.Offline = false; }
        }

        [Fact]
        public void InviteButtonsShowCodeAndHideWhenHostConnectionIsLost()
        {
            Harness.HostGame();
            Assert.True(Host.Player.FindActive("BtnFriendInvite") != null);
            Host.Player.Execute("click BtnInviteCode");
            // The invite code button shows the same code that is stored on the lobby as
            // "invitecode".
            Assert.Equal(GameVars.Session.InviteCode, WindowDialog.Instance.TxtText.text);
            Assert.Equal(GameVars.Session.InviteCode, SteamHub.LobbyActive.GetData<string>("invitecode"));

            string lost = UIManager.GetLngInterface("Error.HostConnectionInterrupted");
            int said = 0;
            // Counts only chat messages equal to the localized host-connection-lost text.
            ChatManager.Instance.OnReceivedMessage += (s, e) => said += e.Message == lost ? 1 : 0;
            Harness.Typed("remote lost", "wait 2");
            // Exactly one message, and the invite buttons are hidden while the session itself
            // stays ingame.
            Assert.Equal(1, said);
            Assert.Null(Host.Player.FindActive("BtnFriendInvite"));
            Assert.Null(Host.Player.FindActive("BtnInviteCode"));
            Assert.True(GameVars.Session.IsIngame);

            // Hosting anew: the line comes once, the menu screen of the last game is gone with its handler.
            Harness.Typed("click BtnExit", "wait 120", "click BtnPlay");
            Harness.RunUntilIngame();
            // Counting starts again at zero, so exactly one message shows that no second handler
            // from the old game adds another line.
            said = 0;
            ChatManager.Instance.OnReceivedMessage += (s, e) => said += e.Message == lost ? 1 : 0;
            Harness.Typed("remote lost", "wait 2");
            Assert.Equal(1, said);
        }

        [Fact]
        public void ExitSavesShutsBoltDownAndReturnsToMainMenu()
        {
            global::Player player = Harness.HostGame();
            // Single fails the test unless HostGame made exactly one world.
            string world = Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Worlds")).Single();
            // No character file exists while ingame; the single one after exit shows that leaving
            // saves the character.
            Assert.Empty(Directory.GetFiles(world, "*.character"));
            Host.Player.Execute("click BtnExit");
            Host.Player.RunFrames(120);
            Assert.False(BoltNetwork.isRunning);
            Assert.False(GameVars.Session.IsIngame);
            Assert.False(SceneManager.GetSceneByName("Ingame").isLoaded);
            Assert.False(SceneManager.GetSceneByName("IngameMenu").isLoaded);
            Assert.True(SceneManager.GetSceneByName("CharacterChoice").isLoaded);
            Assert.Null(SteamHub.LobbyActive);
            // The Play button must be usable again after returning from the game.
            Assert.True(Host.Player.FindActive("BtnPlay").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Single(Directory.GetFiles(world, "*.character"));
        }

        [Fact]
        public void RemoteClientsAreAdmittedOrRefusedAndLeave()
        {
            global::Player host = Harness.HostGame();
            // Four connection attempts: Friend joins, Other gives the wrong password, Friend tries
            // a second time, and Thief presents a forged ticket; each outcome is checked in the
            // log below.
            string log = Harness.Logged(() => Harness.Typed("remote join Friend", "wait 3", "remote join Other guess", "remote join Friend", "remote forge Thief", "wait 3"));
            Assert.Contains("[remote Friend] connected", log);
            Assert.Contains("[remote Friend] gets stream GameData", log); // its character
            Assert.Contains("[remote Other] refused ConnectionRefuseToken {Reason=PasswordIncorrect}", log);
            Assert.Contains("[remote Friend] refused ConnectionRefuseToken {Reason=AlreadyLoggedIn}", log);
            Assert.Contains("[remote Thief] disconnected ConnectionDisconnectToken {Reason=AuthTicketFailed}", log);
            // Of all those attempts only Friend stays connected.
            BoltConnection friend = Assert.Single(BoltNetwork.connections);
            DBCharacter online = GameVars.Session.getCharacter(friend);
            Assert.Equal("Friend", online.Customization.Name);
            // The friend's connection controls its own entity, and its player object differs from
            // the host's.
            Assert.Same(friend, online.MyBoltEntity.controller);
            Assert.NotEqual(host, online.MyPlayer);

            Assert.Contains("Friend joined the game.", WindowChat.Instance.TextMessages.text);
            Assert.Contains("Player disconnected [Friend]", Harness.Logged(() => Harness.Typed("remote leave Friend", "wait 3")));
            Assert.Contains("Friend left the game.", WindowChat.Instance.TextMessages.text);
            Assert.Empty(BoltNetwork.connections);
            // After leaving, the session no longer has a character for that connection.
            Assert.Null(GameVars.Session.getCharacter(friend));
        }

        [Fact]
        public void JoinedRemoteClientIsStreamedTheChunksItAsksFor()
        {
            Harness.HostGame();
            Assert.Contains("[remote Friend] gets stream ChunkData", Harness.Logged(() => Harness.Typed("remote join Friend", "wait 30")));
            // The server sends a client its chunks once every 0.2 s, not on every frame: at most six times in a second.
            int sending = Enumerable.Range(0, (int)(1f / PlayerLoopRunner.FrameTime)).Count(_ => Harness.Logged(() => Harness.Typed("wait 1")).Contains("[remote Friend] gets stream ChunkData"));
            Assert.InRange(sending, 1, 6);
        }

        // A friend hosts (`remote lobby`); after the lines (which find and enter the lobby) Join is clicked and frames pass: the log of it all.
        internal static string JoinFriend(int frames, params string[] lines)
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            // For example, JoinFriend(40, "remote invite") types "remote lobby", "remote invite",
            // "wait 4", "click BtnJoin" and "wait 40", and returns everything logged.
            return Harness.Logged(() => Harness.Typed(lines.Prepend("remote lobby").Concat(new[] { "wait 4", "click BtnJoin", "wait " + frames }).ToArray()));
        }

        [Fact]
        public void SteamJoinRequestJoinsTheFriendsGameWithItsCharacterAndSessionState()
        {
            // The log of the join and the log of the run until ingame are joined, so the asserts
            // see both phases.
            string log = JoinFriend(40, "remote invite") + Harness.Logged(() => Harness.RunUntilIngame()); // until the loading is over
            Assert.Contains("[remote Friend] answers the level request", log);
            Assert.Contains("[remote Friend] lets Hero in", log);
            Assert.True(BoltNetwork.isClient);
            Assert.True(GameVars.Session.IsIngame);
            Assert.True(GameVars.Session.MyCharacter.MyPlayer.GetComponent<BoltEntity>().hasControl);
            Assert.Contains("StreamDataReceived-MyCharacter", log);
            // Two players: the local one and the friend's copy.
            Assert.Equal(2, EntityManager.Instance.CountPlayers); // the friend's session state reached its copy
            Assert.Contains("[remote Friend] gets EventReceiveChunk", log); // answered with the friend's chunks (empty here)
            Assert.Contains("[remote Friend] gets EventLoadingFinished", log);
            Assert.False(LoadingScreen.WaitForLoading);
        }

        [Fact]
        public void ClientsClockFollowsTheSessionTimeFromItsSpawnUnderTheAreasSky()
        {
            JoinFriend(60, "remote invite");
            // Compared to one decimal place.
            Assert.Equal(10f, DayNightCycle.Instance.getTime(), 1); // the friend's session object says 10
            // At least one child of the day-night object, the area's sky, must be active.
            Assert.Contains(Enumerable.Range(0, DayNightCycle.Instance.transform.childCount), i => DayNightCycle.Instance.transform.GetChild(i).gameObject.activeSelf);
        }

        [Fact]
        public void ClientWhoseConnectionDropsSeesTheMessageOnTheMenu()
        {
            JoinFriend(60, "remote invite");
            Harness.Typed("remote lost", "wait 120");
            Assert.False(BoltNetwork.isRunning);
            // The dialog shows the localized message, a space, then the error code text formatted
            // with the numeric value of PeerConnectFailed.
            Assert.Equal(UIManager.GetLngInterface("Error.PeerConnectFailed") + " " + CUtils.Format(UIManager.GetLngInterface("ErrorCode"), (int)EErrorType.PeerConnectFailed),
                WindowDialog.Instance.TxtText.text);
        }

        [Fact]
        public void InviteCodeFindsTheFriendsLobbyAndJoins()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            Harness.Typed("remote lobby", "type TxtInviteCode QX7K2");
            // A five-character code leaves the join button disabled; the six-character code typed
            // next enables it.
            Assert.False(Host.Player.FindActive("BtnJoinViaCode").GetComponent<UnityEngine.UI.Button>().interactable);
            string log = Harness.Logged(() => Harness.Typed("type TxtInviteCode QX7K2M", "click BtnJoinViaCode", "wait 4", "click BtnJoin", "wait 60"));
            Assert.Contains("[remote Friend] lets Hero in", log);
            Assert.True(GameVars.Session.IsIngame);
        }

        [Fact]
        public void ConnectLobbyOnTheCommandLineJoinsTheFriendsGame()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The lobby id is passed on the command line after +connect_lobby.
            foreach (string a in new[] { typeof(Host.Program).Assembly.Location, "+connect_lobby", "109775240917155841" }) start.ArgumentList.Add(a);
            start.Environment["GAME_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            using Process host = Process.Start(start);
            // The script hosts the lobby, creates a Knight named Hero through the creation
            // screens, then joins.
            foreach (string line in new[] { "remote lobby", "wait 30", "click BtnCreate", "wait 45", "type InputName Hero", "click ToggleKnight",
                         "click ButtonNext", "click ButtonCreate", "wait 45", "click BtnJoin", "wait 60" })
                host.StandardInput.WriteLine(line);
            host.StandardInput.Close();
            // Kills the process after 60 seconds so ReadToEnd below cannot wait forever.
            using var guard = new System.Threading.Timer(_ => host.Kill(true), null, 60000, -1);
            string log = host.StandardOutput.ReadToEnd();
            Assert.Contains("[remote Friend] hosts lobby 109775240917155841", log);
            Assert.Contains("joinLobby [109775240917155841]", log);
            Assert.Contains("StreamDataReceived-MyCharacter", log);
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void GameDataStreamIsSplitJoinedAndCheckedOnTheClient()
        {
            JoinFriend(40, "remote invite");
            // On the client, BoltNetwork.server is the connection to the friend's host, whose
            // received streams the test feeds in directly.
            BoltConnection server = BoltNetwork.server;

            // What the host's Connected streams: the character as the host keeps it.
            var data = new MemoryStream();
            // The stream starts with the character channel id followed by the serialized
            // character, as the host would send it.
            CUtils.WriteToStream(data, MultiplayerGameManager.GAMECHANNEL_ID_CHARACTER);
            var renamed = new DBCharacter(new CharacterCustomizationToken("Renamed", ESpeciesGender.Male, Color.white, Color.white, Color.white, Color.white, 0,
                EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false);
            // Twenty items make the data large enough to need more than one part, which the assert
            // below requires.
            for (int i = 0; i < 20; i++)
                renamed.Backpack.AddItem(new ItemWeapon("Sword" + i, 0, 10, 1, 10, EItemRarity.Common, EWeaponType.Sword, EDamageType.Physical, null, ItemWeapon.EItemAttackStat.Melee, i));
            renamed.Serialize(data);
            // Clears the outbox, streams the bytes and collects the data parts from the outbox,
            // giving new arrays on each call.
            byte[][] Split()
            {
                server.Outbox.Clear();
                MultiplayerGameManager.StreamBytes(server, MultiplayerGameManager.GameDataChannel, data.ToArray());
                return server.Outbox.OfType<UdpKit.UdpStreamData>().Select(d => d.Data).ToArray();
            }
            byte[][] damaged = Split();
            Assert.True(damaged.Length > 1);
            // Flips every bit of one byte in the first part, so the joined data no longer matches
            // its hash.
            damaged[0][20] ^= 0xFF;
            string log = Harness.Logged(() =>
            {
                // Parts are fed last to first, so joining cannot rely on the order in which they
                // arrive.
                foreach (byte[] part in damaged.Reverse()) server.ReceiveStream(MultiplayerGameManager.GameDataChannel, part);
                Host.Player.RunFrames(2);
            });
            Assert.Contains("Hash was incorrect", log);
            // The damaged data is rejected and the client keeps its own character.
            Assert.Equal("Hero", GameVars.Session.MyCharacter.Customization.Name);

            // Intact parts from a new split replace the character, so the name changes to Renamed.
            foreach (byte[] part in Split().Reverse()) server.ReceiveStream(MultiplayerGameManager.GameDataChannel, part);
            Host.Player.RunFrames(2);
            Assert.Equal("Renamed", GameVars.Session.MyCharacter.Customization.Name);
        }

        [Fact]
        public void SessionObjectCarriesTimeAndPlayerCountAndPlayersAreScopedByDistance()
        {
            global::Player host = Harness.HostGame();
            string log = Harness.Logged(() => Harness.Typed("remote join Friend", "wait 40")); // past the one-second scoping update
            BoltConnection friend = BoltNetwork.connections.Single();
            SessionObjectEntity session = UnityEngine.Object.FindObjectOfType<SessionObjectEntity>();
            Assert.Equal(2, session.state.PlayerCount);
            // The session object's time matches the day-night clock to one decimal place.
            Assert.Equal(DayNightCycle.Instance.getTime(), session.state.Time, 1);
            Assert.Contains("[remote Friend] gets SessionObject", log); // each client is given the session object
            Assert.Contains("[remote Friend] gets Human(Clone) " + host.GetComponent<BoltEntity>().networkId + " in scope", log);
            Assert.Contains("[remote Second] gets SessionObject", Harness.Logged(() => Harness.Typed("remote join Second", "wait 2")));

            // Moving the host 60 units away takes it out of the friend's scope at the next scoping
            // update.
            host.transform.position += new Vector3(60, 0, 0);
            Assert.Contains("[remote Friend] loses Human(Clone) from scope", Harness.Logged(() => Harness.Typed("wait 40")));
            Assert.DoesNotContain(host.GetComponent<BoltEntity>(), friend.ScopedEntities);
        }
    }
}
