using System.Linq;
namespace Tests { public class ItemDebugTmp { [Xunit.Fact] public void HostDbg() {
    var p = Harness.HostGame(); string s = "";
    foreach (var n in new[] { "MainMenu", "CharacterChoice", "LoadingScreen", "Ingame", "IngameMenu" }) s += " " + n + "=" + UnityEngine.SceneManagement.SceneManager.GetSceneByName(n).isLoaded;
    s += " dialogs=" + UnityEngine.Object.FindObjectsOfType<WindowDialog>().Length + " yes=" + UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>().Count(t => t.name == "BtnYes" && t.gameObject.activeInHierarchy);
    System.IO.File.WriteAllText("/tmp/itemhost.txt", s + "\n"); } } }
