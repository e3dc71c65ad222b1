/*
 * Bootstraps the game once. Awake optionally adds the Steam manager, then creates each attributed
 * manager and factory by reflection. Update waits for loading and, if Steam is used, for a Steam
 * identity, then applies a forced language. It then either starts headless mode for batch runs or
 * loads GoToScene, and removes itself.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartupScript : MonoBehaviour
{
	public bool ForceLanguage;
	public bool UseSteamLib;
	public SGLocalizationManager.ELanguages StartLanguage;

	public string GoToScene;

	public void Awake() {
		// The object survives scene loads, so components added to it, such as headless mode,
		// outlive the scene change.
		DontDestroyOnLoad(gameObject);
		
		if (UseSteamLib) {
			gameObject.AddComponent<SteamManager>();
			GameVars.Account.UsingSteamAccount = true;
			GameVars.Session.InitSteamJoinRequest();
		}

		initManager();
		initFactories();
	}

	public void Update() {
			if (!MainManager.loadingFinished() || (UseSteamLib && !SteamManager.Initialized)) {
				return;
			}

			IDTicket id = GameVars.Account.MyIDTicket;
			if (UseSteamLib && !id.hasSteamID) {
				return;
			}
			
			if (this.ForceLanguage) {
				SGLocalizationManager.Instance.CurrentLanguage = this.StartLanguage;
			}

			Debug.Log("Start with command line args: " + System.String.Join(";", System.Environment.GetCommandLineArgs()));

			string[] args = System.Environment.GetCommandLineArgs();
			if (System.Array.IndexOf(args, "-batchmode") >= 0) {
				HeadlessMode mode = gameObject.AddComponent<HeadlessMode>();
				mode.StartWithArgs(args);
			} else if (!String.IsNullOrEmpty(this.GoToScene)) {
				SceneManager.LoadScene(this.GoToScene);
			}

			Destroy(this);
	}

	private void initManager() {
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		foreach (Type tType in executingAssembly.GetTypesWithAttribute<Manager>()) {
			// Invokes a static, parameterless createInstance on the type's base class, with no
			// target object.
			tType.BaseType.GetMethod("createInstance").Invoke(null, null);
		}
	}

	private void initFactories() {
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		foreach (Type tType in executingAssembly.GetTypesWithAttribute<Factory>()) {
			tType.BaseType.GetMethod("createInstance").Invoke(null, null);
		}
	}
}
