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
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { typeof(Host.Program).Assembly.Location, "-batchmode", "-world", "W", "-pw", "P" }) start.ArgumentList.Add(a);
            start.Environment["GAME_DATA_PATH"] = data;
            var log = new StringBuilder();
            using (Process host = Process.Start(start))
            {
                host.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
                host.BeginErrorReadLine();
                host.StandardInput.WriteLine("wait 9100"); // past the 5 minute autosave
                host.StandardInput.WriteLine("wait 3000"); // the IO thread writes it while the server runs on
                host.StandardInput.Close();
                using var guard = new System.Threading.Timer(_ => host.Kill(true), null, 30000, -1);
                for (string line; (line = host.StandardOutput.ReadLine()) != null && !line.Contains("World saved");)
                    lock (log) log.AppendLine(line);
                string saved = Path.Combine(data, "Worlds", "W", "world.data");
                for (int i = 0; i < 100 && !File.Exists(saved); i++) System.Threading.Thread.Sleep(50); // written by the IO thread
                host.Kill(true);
            }
            string text = log.ToString();
            Assert.Contains("Started server", text);
            Assert.Contains("OnHostConnected", text);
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
            Assert.Equal(6, GameVars.Session.InviteCode.Length);
        }

        [Fact]
        public void LobbyFailureOffersLocalGameThatHostsWithoutSteam()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            Steamworks.SteamSettings.Offline = true;
            try
            {
                Host.Player.Execute("click BtnPlay");
                Host.Player.RunFrames(200);
                Assert.False(BoltNetwork.isRunning);
                Assert.True(SceneManager.GetSceneByName("CharacterChoice").isLoaded);
                Host.Player.Execute("click BtnOK");      // the error box: Error.LobbyCreationFailed
                Host.Player.RunFrames(2);
                Host.Player.Execute("click BtnYes");     // Confirmation.CreateALocalGame
                global::Player player = Harness.RunUntilIngame();
                Assert.NotNull(player);
                Assert.True(BoltNetwork.isServer);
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
            Assert.Equal(GameVars.Session.InviteCode, WindowDialog.Instance.TxtText.text);
            Assert.Equal(GameVars.Session.InviteCode, SteamHub.LobbyActive.GetData<string>("invitecode"));

            string chat = null;
            ChatManager.Instance.OnReceivedMessage += (s, e) => chat = e.Message;
            SteamPeer.SimulateConnectionLost();
            Host.Player.RunFrames(2);
            Assert.Equal(UIManager.GetLngInterface("Error.HostConnectionInterrupted"), chat);
            Assert.Null(Host.Player.FindActive("BtnFriendInvite"));
            Assert.Null(Host.Player.FindActive("BtnInviteCode"));
            Assert.True(GameVars.Session.IsIngame);
        }

        [Fact]
        public void ExitSavesShutsBoltDownAndReturnsToMainMenu()
        {
            global::Player player = Harness.HostGame();
            string world = Directory.GetDirectories(Path.Combine(Application.persistentDataPath, "Worlds")).Single();
            Assert.Empty(Directory.GetFiles(world, "*.character"));
            Host.Player.Execute("click BtnExit");
            Host.Player.RunFrames(120);
            Assert.False(BoltNetwork.isRunning);
            Assert.False(GameVars.Session.IsIngame);
            Assert.False(SceneManager.GetSceneByName("Ingame").isLoaded);
            Assert.False(SceneManager.GetSceneByName("IngameMenu").isLoaded);
            Assert.True(SceneManager.GetSceneByName("CharacterChoice").isLoaded);
            Assert.Null(SteamHub.LobbyActive);
            Assert.True(Host.Player.FindActive("BtnPlay").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Single(Directory.GetFiles(world, "*.character"));
        }

        // The login token a client's StartSession builds, for a friend with this Steam ID; ticketFor = whom Steam made the ticket for.
        static RequestLoginToken ClientToken(string name, ulong steamId, string password, ulong ticketFor)
        {
            ulong me = Steamworks.SteamSettings.UserId;
            Steamworks.SteamSettings.UserId = ticketFor;
            var ticket = new IDTicket();
            ticket.setSteamID(new Steamworks.CSteamID(steamId));
            ticket.loadSteamAuthSessionTicket(null);
            Steamworks.SteamSettings.UserId = me;
            var custom = new CharacterCustomizationToken(name, ESpeciesGender.Female, Color.white, Color.white, Color.white, Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin);
            int rnd = 4711;
            return new RequestLoginToken { MyCharacter = new DBCharacter(7, ticket, custom, false), rndAuthToken = rnd,
                ServerPassword = CUtils.ConvertMD5ToString(CUtils.CreateMD5(password + rnd)) };
        }

        [Fact]
        public void ServerAdmitsClientWithLoginTokenAndRefusesWrongPasswordDuplicateAndBadTicket()
        {
            global::Player host = Harness.HostGame();
            BoltConnection friend = BoltNetwork.ConnectRemoteClient(ClientToken("Friend", 42, "", 42));
            Host.Player.RunFrames(3);
            Assert.True(friend.IsConnected);
            DBCharacter online = GameVars.Session.getCharacter(friend);
            Assert.Equal("Friend", online.Customization.Name);
            Assert.Same(friend, online.MyBoltEntity.controller);
            Assert.NotEqual(host, online.MyPlayer);
            Assert.Contains(friend.Outbox, o => o is UdpKit.UdpStreamData d && d.Channel.Equals(MultiplayerGameManager.GameDataChannel));

            BoltConnection wrongPw = BoltNetwork.ConnectRemoteClient(ClientToken("Other", 43, "guess", 43));
            Assert.Equal(ConnectionRefuseToken.ERefuseReason.PasswordIncorrect, ((ConnectionRefuseToken)wrongPw.RefuseToken).Reason);
            BoltConnection twice = BoltNetwork.ConnectRemoteClient(ClientToken("Friend", 42, "", 42));
            Assert.Equal(ConnectionRefuseToken.ERefuseReason.AlreadyLoggedIn, ((ConnectionRefuseToken)twice.RefuseToken).Reason);

            BoltConnection forged = BoltNetwork.ConnectRemoteClient(ClientToken("Thief", 44, "", 42));
            Host.Player.RunFrames(3);
            Assert.False(forged.IsConnected);
            Assert.Equal(ConnectionDisconnectToken.EDisconnectReason.AuthTicketFailed, ((ConnectionDisconnectToken)forged.DisconnectToken).Reason);
            Assert.Null(GameVars.Session.getCharacter(forged));
            Assert.True(friend.IsConnected);
        }

        internal const ulong FriendId = 76561190000000042UL;

        // A friend hosting: the lobby their game made, with its server and invite code.
        internal static SteamHubLobby FriendLobby()
        {
            SteamHubLobby lobby = SteamHub.SimulateLobby(new Steamworks.CSteamID(FriendId), 6);
            lobby.ServerId = new Steamworks.CSteamID(FriendId);
            lobby.SetData("invitecode", "QX7K2M");
            return lobby;
        }

        // The friend's game answers the level request (lobby message 1) as its host code does; then Join is clicked.
        internal static (UdpKit.UdpEndPoint, RequestLoginToken) AnswerLevelsAndJoin(SteamHubLobby lobby, bool accept = false)
        {
            var request = new MemoryStream(SteamHub.GetLobbyChatLog(lobby.LobbyId).Last().Value);
            Assert.Equal(1, request.ReadByte());
            var answer = new MemoryStream();
            answer.WriteToStream((byte)2);
            answer.WriteToStream(Steamworks.SteamSettings.UserId);
            CharacterDatabase.Instance.getLevelFromIDList(request, answer);
            SteamHub.SimulateChatMessage(lobby.LobbyId, new Steamworks.CSteamID(FriendId), answer.ToArray());
            Host.Player.RunFrames(2);
            (UdpKit.UdpEndPoint, RequestLoginToken) sent = default;
            BoltNetwork.RemoteServer = (ep, token) => { sent = (ep, (RequestLoginToken)token); return accept ? (true, new ConnectionAcceptToken()) : null; };
            Host.Player.Execute("click BtnJoin");
            for (int i = 0; i < 300 && sent.Item2 == null; i++) Host.Player.Frame();
            return sent;
        }

        static void AssertLoginToken(RequestLoginToken token)
        {
            Assert.NotNull(token);
            Assert.Equal("Hero", token.MyCharacter.Customization.Name);
            Assert.Equal(CUtils.ConvertMD5ToString(CUtils.CreateMD5("" + token.rndAuthToken)), token.ServerPassword);
            Assert.Equal(Steamworks.SteamSettings.UserId, token.MyCharacter.MyIDTicket.SteamID.m_SteamID);
            Assert.True(token.MyCharacter.MyIDTicket.hasSteamTicket);
        }

        [Fact]
        public void SteamJoinRequestJoinsFriendLobbyAndConnectsWithLoginToken()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            SteamHubLobby lobby = FriendLobby();
            SteamHub.SimulateJoinRequest(lobby.LobbyId, new Steamworks.CSteamID(FriendId));
            Host.Player.RunFrames(3);
            Assert.Equal(lobby.LobbyId, SteamHub.LobbyActive.LobbyId);
            Assert.Null(Host.Player.FindActive("BtnJoin")); // not before the host's level answer
            var (endpoint, token) = AnswerLevelsAndJoin(lobby);
            Assert.True(BoltNetwork.isClient);
            Assert.Equal(new Steamworks.CSteamID(FriendId).ToEndPoint(), endpoint);
            AssertLoginToken(token);
        }

        [Fact]
        public void InviteCodeFindsLobbyAndConnectsWithLoginToken()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            SteamHubLobby other = SteamHub.SimulateLobby(new Steamworks.CSteamID(FriendId + 1), 6);
            SteamHubLobby lobby = FriendLobby();
            Host.Player.Execute("type TxtInviteCode QX7K2");
            Assert.False(Host.Player.FindActive("BtnJoinViaCode").GetComponent<UnityEngine.UI.Button>().interactable);
            Host.Player.Execute("type TxtInviteCode QX7K2M");
            Host.Player.Execute("click BtnJoinViaCode");
            Host.Player.RunFrames(4);
            Assert.Equal(lobby.LobbyId, SteamHub.LobbyActive.LobbyId);
            var (_, token) = AnswerLevelsAndJoin(lobby);
            AssertLoginToken(token);
        }

        [Fact]
        public void GameDataStreamIsSplitJoinedAndCheckedOnTheClient()
        {
            Harness.Boot();
            Harness.AddCharacter("Hero");
            SteamHubLobby lobby = FriendLobby();
            SteamHub.SimulateJoinRequest(lobby.LobbyId, new Steamworks.CSteamID(FriendId));
            Host.Player.RunFrames(3);
            AnswerLevelsAndJoin(lobby, accept: true);
            Host.Player.RunFrames(2);
            BoltConnection server = BoltNetwork.server;

            // What the host's Connected streams: the character as the host keeps it.
            var data = new MemoryStream();
            CUtils.WriteToStream(data, MultiplayerGameManager.GAMECHANNEL_ID_CHARACTER);
            var renamed = new DBCharacter(new CharacterCustomizationToken("Renamed", ESpeciesGender.Male, Color.white, Color.white, Color.white, Color.white, 0,
                EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false);
            for (int i = 0; i < 20; i++)
                renamed.Backpack.AddItem(new ItemWeapon("Sword" + i, 0, 10, 1, 10, EItemRarity.Common, EWeaponType.Sword, EDamageType.Physical, null, ItemWeapon.EItemAttackStat.Melee, i));
            renamed.Serialize(data);
            byte[][] Split()
            {
                server.Outbox.Clear();
                MultiplayerGameManager.StreamBytes(server, MultiplayerGameManager.GameDataChannel, data.ToArray());
                return server.Outbox.Cast<UdpKit.UdpStreamData>().Select(d => d.Data).ToArray();
            }
            var log = new StringWriter(); TextWriter console = Console.Out; Console.SetOut(log);
            try
            {
                byte[][] damaged = Split();
                Assert.True(damaged.Length > 1);
                damaged[0][20] ^= 0xFF;
                foreach (byte[] part in damaged.Reverse()) server.ReceiveStream(MultiplayerGameManager.GameDataChannel, part);
                Host.Player.RunFrames(2);
                Assert.Contains("Hash was incorrect", log.ToString());
                Assert.Equal("Hero", GameVars.Session.MyCharacter.Customization.Name);

                foreach (byte[] part in Split().Reverse()) server.ReceiveStream(MultiplayerGameManager.GameDataChannel, part);
                Host.Player.RunFrames(2);
                Assert.Equal("Renamed", GameVars.Session.MyCharacter.Customization.Name);
                Assert.Contains("StreamDataReceived-MyCharacter", log.ToString());
            }
            finally { Console.SetOut(console); }
        }

        [Fact]
        public void SessionObjectCarriesTimeAndPlayerCountAndPlayersAreScopedByDistance()
        {
            global::Player host = Harness.HostGame();
            BoltConnection friend = BoltNetwork.ConnectRemoteClient(ClientToken("Friend", 42, "", 42));
            Host.Player.RunFrames(40); // past the one-second scoping update
            SessionObjectEntity session = UnityEngine.Object.FindObjectOfType<SessionObjectEntity>();
            Assert.Equal(2, session.state.PlayerCount);
            Assert.Equal(DayNightCycle.Instance.getTime(), session.state.Time, 1);
            Assert.Contains(host.GetComponent<BoltEntity>(), friend.ScopedEntities);
            Assert.Contains(session.entity, friend.ScopedEntities); // each client is given the session object
            BoltConnection second = BoltNetwork.ConnectRemoteClient(ClientToken("Second", 43, "", 43));
            Assert.Contains(session.entity, second.ScopedEntities);

            host.transform.position += new Vector3(60, 0, 0);
            Host.Player.RunFrames(40);
            Assert.DoesNotContain(host.GetComponent<BoltEntity>(), friend.ScopedEntities);
        }
    }
}
