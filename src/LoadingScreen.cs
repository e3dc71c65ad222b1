/*
 * Fades a full-screen black image between scene changes, optionally showing a random hint.
 * ChangeScene fades to black, runs an optional loadStep, and swaps the active scene for the
 * target, which is loaded additively. Update then polls by name until the target is loaded, makes
 * it active, and fades back in. The fade-in waits while the static WaitForLoading is true, which
 * lets other screens hold it until their own work is done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour {
    public static LoadingScreen Instance;

    public GameObject Background;
    public Image BlackScreen;
    public GameObject[] Hints;

    public static bool WaitForLoading;

    private bool m_hintShown;

    private bool m_wait4newScene;
    private bool m_foundNewScene;
    private string m_newScene;

    public float FadeSeconds = 1f;

    public string Target { get { return m_newScene; } }

    void Start() {
        // Keeps a single loading screen: an older instance's GameObject is destroyed before this
        // one takes over Instance.
        if (Instance != null) Destroy(Instance.gameObject);
        Instance = this;
        Background.SetActive(false);
        BlackScreen.gameObject.SetActive(true);
        // A duration of zero makes the black image fully transparent at once.
        BlackScreen.CrossFadeAlpha(0f, 0, true);
    }

    private void Update() {
        if (m_wait4newScene && !m_foundNewScene) {
            Scene newScene = SceneManager.GetSceneByName(m_newScene);
            // Additive LoadScene only finishes on a later frame, so the scene is looked up by name
            // each frame until it is loaded and valid.
            if (newScene.isLoaded && newScene.IsValid()) {
                m_foundNewScene = true;
                m_wait4newScene = false;
                SceneManager.SetActiveScene(newScene);
            }
        }
        if (m_foundNewScene && !WaitForLoading) {
            m_foundNewScene = false;
            // With a hint visible, the screen first goes black for 0.3s so the hint can be hidden
            // behind it, then fades out over 0.5s.
            if (m_hintShown)
                fadeTo(1f, 0.3f, () => {
                    HideHint();
                    fadeTo(0f, 0.5f, null);
                });
            else
                fadeTo(0f, 0.5f, null);
        }
    }

    private void fadeTo(float alpha, float seconds, System.Action finished) {
        BlackScreen.CrossFadeAlpha(alpha, seconds, true);
        // The finished callback is scheduled for the same duration as the fade, so it runs once
        // the fade has reached its target.
        BaseManager<SGTimeManager>.Instance.addTimedCall(finished, seconds, true);
    }

    public void ShowRandomHint() {
        m_hintShown = true;
        Background.SetActive(true);
        Hints[Random.Range(0, Hints.Length)].SetActive(true);
    }

    public void HideHint() {
        m_hintShown = false;
        Background.SetActive(false);
        foreach (GameObject obj in Hints) obj.SetActive(false);
    }

    public void ChangeScene(string target, bool showHint = false) {
        ChangeScene(target, showHint, null);
    }

    public void ChangeScene(string target, bool showHint, System.Action loadStep) {
        m_wait4newScene = false;
        m_foundNewScene = false;
        m_newScene = target;

        if (showHint) {
            fadeTo(1f, 0.3f, () => {
                ShowRandomHint();
                // After the hint is shown the black image fades away again, so the hint stays
                // visible while the scene loads.
                Instance.fadeTo(0f, 0.3f, () => {
                    if (loadStep != null) loadStep();
                    m_foundNewScene = false;
                    m_wait4newScene = true;
                    SceneManager.LoadScene(m_newScene, LoadSceneMode.Additive);
                    // On this path the new scene is requested before the old active scene is
                    // unloaded; the no-hint path below does it in the opposite order.
                    if (SceneManager.GetActiveScene().IsValid()) SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
                });
            });
        } else {
            fadeTo(1f, 0.5f, () => {
                HideHint();
                if (loadStep != null) loadStep();
                m_foundNewScene = false;
                m_wait4newScene = true;
                if (SceneManager.GetActiveScene().IsValid()) SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
                SceneManager.LoadScene(m_newScene, LoadSceneMode.Additive);
            });
        }
    }
}
