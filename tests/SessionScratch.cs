using System; using System.IO; using UnityEngine; using Xunit; using UnityEngine.SceneManagement;
namespace Tests { public class SessionScratch { 
  [Fact] public void Scratch() {
    var w = new StringWriter(); Console.SetOut(w);
    try {
    Harness.HostGame();
    foreach (var f in Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories)) Console.WriteLine("DBG1 " + f + " " + File.GetLastWriteTime(f).ToString("ss.fff"));
    Host.Player.Execute("click BtnExit");
    Host.Player.RunFrames(120);
    foreach (var f in Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories)) Console.WriteLine("DBG2 " + f+ " " + File.GetLastWriteTime(f).ToString("ss.fff"));
    } finally { File.WriteAllText("/tmp/hs/scratch.txt", w.ToString()); }
} } }
