using System; using System.IO; using UnityEngine; using Xunit; using UnityEngine.SceneManagement;
namespace Tests { public class SessionScratch { 
  static string S() { string scenes = ""; foreach (var n in new[]{"MainMenu","CharacterChoice","Ingame","IngameMenu","LoadingScreen"}) if (SceneManager.GetSceneByName(n).isLoaded) scenes += n + ","; return scenes + " active=" + SceneManager.GetActiveScene().name + " screens=" + UnityEngine.Object.FindObjectsOfType<CharacterChoiceScreen>().Length; }
  [Fact] public void Scratch() {
    var w = new StringWriter(); Console.SetOut(w);
    try {
    Harness.Boot(); Console.WriteLine("DBG boot " + S());
    Harness.AddCharacter("Hero"); Console.WriteLine("DBG add " + S());
    Host.Player.Execute("click BtnPlay");
    Harness.RunUntilIngame(); Console.WriteLine("DBG ingame " + S());
    } finally { File.WriteAllText("/tmp/hs/scratch.txt", w.ToString()); }
} } }
