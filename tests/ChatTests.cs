using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChatTests
    {
        /// <summary>Opens the chat window with Enter, types the line into ChatInput and sends it with Enter.</summary>
        static void Say(string line)
        {
            Host.Player.Execute("key Return");
            Host.Player.Frame();
            Host.Player.Execute("type ChatInput " + line);
            Host.Player.Execute("key Return");
            Host.Player.RunFrames(3);
        }

        static string Chat => WindowChat.Instance.TextMessages.text;

        /// <summary>A remote client named DevPlayer joins the hosted game and raises EventGetDevAccess.</summary>
        static BoltConnection JoinDev()
        {
            var token = new RequestLoginToken { rndAuthToken = 7, ServerPassword = CUtils.ConvertMD5ToString(CUtils.CreateMD5(GameVars.Session.Password + "7")),
                MyCharacter = new DBCharacter(new CharacterCustomizationToken("DevPlayer", ESpeciesGender.Male, Color.white, Color.white,
                    Color.white, Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false) };
            BoltConnection dev = BoltNetwork.ConnectRemoteClient(token);
            Host.Player.RunFrames(2);
            dev.ReceiveEvent(new EventGetDevAccess());
            Host.Player.RunFrames(2);
            return dev;
        }

        /// <summary>The dev client types a chat line; returns the command responses the server streamed back to it.</summary>
        static string Dev(BoltConnection dev, string line)
        {
            dev.Outbox.Clear();
            dev.ReceiveEvent(new EventChatMessage { Message = line });
            Host.Player.RunFrames(2);
            return string.Join("\n", dev.Outbox.OfType<UdpKit.UdpStreamData>().Where(d => d.Channel.Equals(MultiplayerGameManager.WorldChatChannel))
                .Select(d => { var ms = new System.IO.MemoryStream(d.Data); CUtils.ReadFromStreamByte(ms); return CUtils.ReadFromStreamString(ms); }));
        }

        [Fact]
        public void HostSendsChatAndEveryoneReceivesItWithTheOwnerRank()
        {
            global::Player me = Harness.HostGame();
            Say("hello there");
            Assert.Contains("[Hero]: hello there", Chat);
            Assert.Contains("<color=#ff0000>", Chat);
            Assert.True(WindowChat.Instance.MessageContainer.activeSelf);
        }

        [Fact]
        public void GodMakesInvulnerableForDeveloperOnly()
        {
            global::Player me = Harness.HostGame();
            Say("/god");
            Assert.Contains("Command [<b>/god</b>] not found!", Chat);
            BoltConnection dev = JoinDev();
            Assert.Equal(EServerRank.Developer, GameVars.Account.getRank(dev));
            string r = Dev(dev, "/god Hero");
            Assert.True(me.IsInvulnerable, r);
            Dev(dev, "/ungod Hero");
            Assert.False(me.IsInvulnerable);
        }
    }
}
