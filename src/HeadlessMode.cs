/*
 * Starts a batch-mode server. StartWithArgs reads the world name and password from the command
 * line, opens the console and loads the in-game scene additively. Update then polls each frame
 * until that scene is loaded and hosts the Steam session once. The step enum keeps Update idle
 * before StartWithArgs and after hosting.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Steamworks;
using Bolt;

public class HeadlessMode : MonoBehaviour {
	enum InitSteps {
		Inactive,
		WaitForScenes,
		Finished
	}
	InitSteps m_mySteps = InitSteps.Inactive;
	string m_WorldName = "myworld";
	string m_Password = string.Empty;

	void Update () {
		if (m_mySteps == InitSteps.WaitForScenes) {
			Scene s = SceneManager.GetSceneByName (CGlobals.SCENE_INGAME);
			if (s.IsValid () && s.isLoaded) { // Scene is loaded, so log on steam
				GameVars.Session.HostSessionSteam(null, m_WorldName, m_Password);
				m_mySteps = InitSteps.Finished;
			}
		}
	}

	public void StartWithArgs(string[] args) {
		// Do stuff depending on args
		GameVars.Session.IsBatchmode = true;
		int world, key;
		world = Array.IndexOf (args, "-world");
		key = Array.IndexOf (args, "-pw");
		// A flag given as the last argument has no value after it, so the default stays.
		if (world >= 0 && args.Length > (world+1)) // exists and valid
			m_WorldName = args [(world + 1)];
		if (key >= 0 && args.Length > (key+1)) // exists and valid
			m_Password = args [(key + 1)];

		// Server
		ConsoleWriter.Open();
		Console.WriteLine("\nStarted server");
		SceneManager.LoadScene(CGlobals.SCENE_INGAME, LoadSceneMode.Additive);
		m_mySteps = InitSteps.WaitForScenes;
	}
}
