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
                host.StandardInput.Close();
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
    }
}
