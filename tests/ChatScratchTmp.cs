using Xunit;
using System.Linq;
using System.Reflection;
namespace Tests { public class ChatScratchTmp { [Fact] public void Scratch() {
    var me = Harness.HostGame();
    var d = DungeonTests.SomeDungeon();
    string a = "cl " + (me.GetComponent<MultiplayerPlayerChunkLoader>() != null) + " en " + me.GetComponent<MultiplayerPlayerChunkLoader>()?.enabled + " hasAreaCb " + (me.OnAreaChanged != null);
    var cl = me.GetComponent<MultiplayerPlayerChunkLoader>();
    a += " hs " + typeof(MultiplayerPlayerChunkLoader).GetField("handlerState", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(cl) + " pl " + (typeof(MultiplayerPlayerChunkLoader).GetField("m_myPlayer", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(cl) == me) + " ingame " + GameVars.Session.IsIngame;
    EntityManager.TeleportEntityIntoDungeon(me, d);
    Host.Player.Frame();
    var f = typeof(DungeonManager).GetField("m_dungeonsToLoad", BindingFlags.NonPublic|BindingFlags.Instance);
    var l = (System.Collections.IList)f.GetValue(DungeonManager.Instance);
    a += " toload " + l.Count + " dgid " + me.DungeonID + " ";
    DungeonManager.Instance.trySpawnDungeon(me.DungeonID);
    a += " toload2 " + l.Count;
    Host.Player.RunFrames(3);
    var g = (System.Collections.IDictionary)typeof(DungeonManager).GetField("m_loadedDungeons", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(DungeonManager.Instance);
    var w = (System.Collections.IList)typeof(DungeonManager).GetField("m_dungeonsToWaitFor", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(DungeonManager.Instance);
    a += " wait " + w.Count + " getd " + (DungeonManager.Instance.getDungeon(me.DungeonID) != null) + " same " + (DungeonManager.Instance.getDungeon(me.DungeonID) == d);
    a += " loaded " + g.Count + " active " + d.Active;
    Assert.Fail(a);
} } }
