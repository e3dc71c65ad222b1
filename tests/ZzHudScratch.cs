using System; using System.IO; using UnityEngine; using Xunit;
namespace Tests { public class ZzHudScratch { [Fact] public void Dump() {
 var log = new StringWriter(); var old = Console.Out; Console.SetOut(log);
 string s = "";
 try { var p = Harness.HostGame(); s += "player " + (p != null) + " ingame " + GameVars.Session.IsIngame + " menu " + UnityEngine.SceneManagement.SceneManager.GetSceneByName("IngameMenu").isLoaded + "\n";
 } finally { Console.SetOut(old); }
 File.WriteAllText("/tmp/hudscratch.log", s + log);
}}}
