using Xunit;
using System.Linq;
namespace Tests { public class ChatScratchTmp { [Fact] public void Scratch() {
    var me = Harness.HostGame();
    var dev = ChatTests.JoinDev();
    var ch = GameVars.Session.getCharacter(dev);
    string a = "conn " + dev.IsConnected + " char " + (ch != null) + " player " + (ch?.MyPlayer != null) + " name " + ch?.MyPlayer?.PlayerName + " hostconn " + (GameVars.Session.getConnectionFromPlayer(me) != null) + " rank " + GameVars.Account.getRank(me);
    string got = "";
    ChatManager.Instance.OnReceivedMessage += (s, e) => got += e.Message;
    try { ChatManager.Instance.SendServerMessage(EntityManager.getCurrentPlayer(), null, EServerRank.Owner, "/god", null); } catch (System.Exception ex) { a += ex.ToString().Substring(0, 900); }
    a += " got:" + got + " chatInst " + (WindowChat.Instance != null) ;
    Assert.Fail(a);
} } }
