/*
 * Runs the wait after entering a game: StartLoading sets a minimum of three seconds, and Update
 * finishes only when that time has run out and chunk loading has stopped. At that point it ends
 * the player's loading mode and tells LoadingScreen to fade out, or hides its hint directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IngameScreen : MonoBehaviour {
    public static IngameScreen Instance;
    public AudioSource AudioMusic;
    private bool m_needInit;
    private float m_minTime = 0;

    private void Awake() {
        Instance = this;
    }

    private void Update() {
        // The countdown starts only once the local player exists, so time spent before the player
        // spawns doesn't count toward the three seconds.
        if (m_minTime > 0 && GameVars.Session.MyCharacter.MyPlayer != null) m_minTime -= BaseManager<SGTimeManager>.Instance.DeltaTime;
        if (m_needInit && !ChunkManagerMP.IsWorking && m_minTime <= 0) {
            m_needInit = false;
            IngameMenuScreen.Instance.UpdateButton();
            // Restores the chunk limit that StartLoading lifted for the loading phase.
            ChunkManagerMP.StopWhenReachingMaxTime = true;
            GameVars.Session.MyCharacter.MyPlayer.setLoadingMode(false);
            // If LoadingScreen is holding its fade-out, clearing the flag lets its Update fade
            // out; otherwise the hint is hidden here.
            if (LoadingScreen.WaitForLoading) LoadingScreen.WaitForLoading = false;
            else LoadingScreen.Instance.HideHint();
        }
    }

    public void StartLoading() {
        Resources.UnloadUnusedAssets(); // Free some memory
        Shader.WarmupAllShaders();

        m_minTime = 3; // Add min 3 seconds
        ChunkManagerMP.StopWhenReachingMaxTime = false;
        m_needInit = true;
    }

    public void Init() {
        if (GameVars.Session.IsServer) BoltNetwork.Instantiate(BoltPrefabs.SessionObject);
    }
}
