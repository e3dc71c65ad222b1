/*
 * Sets up the main menu by loading the loading scene (if it isn't loaded yet) and the character
 * screen additively. It then makes the character screen the active scene once it has loaded. While
 * the loading screen is heading to the main menu, it holds the fade-in until the Bolt network has
 * stopped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuScreen : MonoBehaviour {
    private bool m_makeMainScreenActive;

    void Start() {
        if (!SceneManager.GetSceneByName(CGlobals.SCENE_LOADING).IsValid()) SceneManager.LoadScene(CGlobals.SCENE_LOADING, LoadSceneMode.Additive);

        // Start and prepare Screens
        SceneManager.LoadScene(CGlobals.SCENE_CHARACTER_SCREEN, LoadSceneMode.Additive);

        m_makeMainScreenActive = true;
    }

    void Update() {
        updateMainScreen();
        // WaitForLoading stays true as long as BoltNetwork is still running, so the fade-in waits
        // for shutdown.
        if (LoadingScreen.WaitForLoading && LoadingScreen.Instance.Target == CGlobals.SCENE_MENU_MAIN) LoadingScreen.WaitForLoading = BoltNetwork.isRunning;
    }

    private void updateMainScreen() {
        if (!m_makeMainScreenActive) return;
        Scene characterScene = SceneManager.GetSceneByName(CGlobals.SCENE_CHARACTER_SCREEN);
        // Additive loads finish on a later frame, so this check repeats each frame until the scene
        // is ready.
        if (characterScene.isLoaded && characterScene.IsValid()) {
            m_makeMainScreenActive = false;
            SceneManager.SetActiveScene(characterScene);
        }
    }
}
