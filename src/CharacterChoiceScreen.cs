/*
 * Drives the character selection menu: it enables the create, play and join buttons from the
 * character count, the Bolt network state and a one-shot click latch, then starts hosting or
 * joining a game in the ingame scene. Joining has two stages: a Steam lobby join, from an invite
 * code or a friend request, reports to sessionJoined, which asks for the level list, and
 * levelListRetrieved then switches the screen into multiplayer mode, where Join replaces Play.
 * Start also reports a stored session error, and after a failed lobby or host creation it offers a
 * local game once the error box closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class CharacterChoiceScreen : MonoBehaviour
{
    public UIWindow WindowConnecting;
    public UIButtonExtended BtnCreate;
    public UIButtonExtended BtnPlay;
    public UIButtonExtended BtnJoin;

    public GameObject GOMPExtension;
    public UIButtonExtended BtnJoinViaCode;
    public GameObject GOInviteExtension;
    public TMP_InputField TxtInviteCode;

    public ToggleGroup CharacterGroup;
    public UIAddCharacterList CharacterList;
    public GameObject GORoadmap;

    /// <summary>
    /// Set once a scene change has started and never cleared here, so the create, play and join
    /// buttons stay disabled and their handlers return early for the rest of this screen's life.
    /// </summary>
    bool m_clickedSomething;
    string m_gamePW;
    string m_worldName;
    /// <summary>
    /// True while a Bolt session from before this screen is still running; Update clears it and
    /// refreshes the buttons once the network has stopped.
    /// </summary>
    bool m_waitForShutdown;
    /// <summary>
    /// Set after a lobby join and level list both succeed; it shows the multiplayer panel instead
    /// of Play and makes a double-click call Join.
    /// </summary>
    bool m_MPMode;
    bool m_localMode;
    /// <summary>
    /// Set by Start after a lobby or host creation failure; read by msgBoxClosed to offer a local
    /// game.
    /// </summary>
    bool m_askForLocalMode;

    /// <summary>
    /// The setter refreshes the buttons, so setting the latch disables them at once.
    /// </summary>
    bool ClickedSomething { get { return m_clickedSomething; } set { m_clickedSomething = value; updateUI(); } }

    void Awake()
    {
        CharacterDatabase.Instance.OnCharacterChanged += OnCharacterDBChanged;
        CharacterList.SetPlayHandler(DoubleClickHandler);
        CharacterList.ChoiceChanged += CharacterChoiceChanged;
        GORoadmap.SetActive(false);
    }

    void Start()
    {
        m_gamePW = string.Empty;
        m_waitForShutdown = BoltNetwork.isRunning;
        updateUI();

        // The handler is subscribed before the pending-request check, so a request that arrived
        // before this screen existed is still handled.
        GameVars.Session.OnFriendJoinRequest += FriendJoinRequested;

        if(GameVars.Session.HasFriendJoinRequest)
            FriendJoinRequested();

        EErrorType lastError = GameVars.Session.retrieveError();
        if (lastError == EErrorType.LobbyCreationFailed || lastError == EErrorType.HostCreationFailed)
            m_askForLocalMode = true;

        // The key comes from the enum name, e.g. "Error.HostCreationFailed". The box opens only if
        // localized text exists for it, and msgBoxClosed, with the local-game offer, runs only
        // from that box.
        string errorHeader = "Error." + lastError.ToString();
        if (UIManager.HasLngInterface(errorHeader))
            WindowDialog.Instance.OpenErrorWindow(UIManager.GetLngInterface(errorHeader) + " " + CUtils.Format(UIManager.GetLngInterface("ErrorCode"), (int)lastError), msgBoxClosed);
    }

    void msgBoxClosed(object args)
    {
        if (m_askForLocalMode)
        {
            // Accepting switches to local hosting and goes through Play, which still needs a free
            // button state and at least one character.
            WindowDialog.Instance.OpenConfirmation(UIManager.GetLngInterface("Header.LocalGame"), UIManager.GetLngInterface("Confirmation.CreateALocalGame"), (bool b, object obj) =>
            {
                if (b)
                {
                    m_localMode = true;
                    Play();
                }
            }, null);
        }
    }

    void Update()
    {
        if(m_waitForShutdown && !BoltNetwork.isRunning)
        {
            m_waitForShutdown = false;
            updateUI();
        }
    }

    void updateUI()
    {
        // Create needs fewer than 10 characters; Play and Join need at least one. With 10
        // characters only Create is disabled.
        BtnCreate.interactable = canClickAButton() && CharacterDatabase.Instance.CharacterCount < 10;
        BtnPlay.interactable = canClickAButton() && CharacterDatabase.Instance.CharacterCount > 0;
        BtnJoin.interactable = canClickAButton() && CharacterDatabase.Instance.CharacterCount > 0;

        BtnPlay.gameObject.SetActive(!m_MPMode);
        GOMPExtension.SetActive(m_MPMode);
        GOInviteExtension.SetActive(!m_MPMode);

        // Invite codes are exactly six characters; InviteCodeChanged re-runs this on each edit.
        BtnJoinViaCode.interactable = TxtInviteCode.text.Length == 6;
    }

    bool canClickAButton()
    {
        return !BoltNetwork.isRunning && !ClickedSomething;
    }

    void OnDestroy()
    {
        CharacterDatabase.Instance.OnCharacterChanged -= OnCharacterDBChanged;
        CharacterList.ChoiceChanged -= CharacterChoiceChanged;
        GameVars.Session.OnFriendJoinRequest -= FriendJoinRequested;
    }

    void OnCharacterDBChanged(object sender, System.EventArgs e)
    {
        CharacterList.Reload();
    }

    void CharacterChoiceChanged(object sender, System.EventArgs e)
    {
        var realSender = sender as DBCharacter;
        if (realSender == null)
            return;
        
        // The selected character's ID becomes the world name passed to hosting; a sender that is
        // not a DBCharacter leaves the previous value.
        m_worldName = realSender.getID(false);
    }

    public void CreateNewCharacter()
    {
        if (!canClickAButton())
            return;
        // Repeats the button rule because this method can be called without going through the
        // button state.
        if (CharacterDatabase.Instance.CharacterCount >= 10)
            return;

        ClickedSomething = true;

        LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_CHARACTER_CREATION);
    }

    void DoubleClickHandler()
    {
        if(!m_MPMode)
            Play();
        else
            Join();
    }

    public void Play()
    {
        if (!canClickAButton() || CharacterDatabase.Instance.CharacterCount == 0)
            return;

        ClickedSomething = true;

        // Only the first active toggle is used, since the loop breaks after it; with no active
        // toggle no scene change starts.
        foreach (var toggle in CharacterGroup.ActiveToggles())
        {
            int id = toggle.GetComponent<UICharacterSelect_Unit>().CharacterID;
            Debug.Log("Clicked on play. Choosed character #" + id);

            // Saves the list's current ID under CharacterListLastID, the same key
            // CharacterCreationScreen writes after adding a character.
            PlayerPrefs.SetInt("CharacterListLastID", CharacterList.GetID());
            LoadingScreen.WaitForLoading = true;
            // Runs once the ingame scene has loaded: it unloads the main menu scene, then hosts
            // over Steam, or as a local session when m_localMode was set by the local-game offer.
            LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_INGAME, true, () =>
            {
                SceneManager.UnloadSceneAsync(CGlobals.SCENE_MENU_MAIN);

                if(!m_localMode)
                    GameVars.Session.HostSessionSteam(CharacterDatabase.Instance.getCharacter(id), m_worldName, m_gamePW);
                else
                    GameVars.Session.HostSession(CharacterDatabase.Instance.getCharacter(id), m_worldName, m_gamePW, 27272);
            });

            break;
        }
    }

    public void InviteCodeChanged()
    {
        updateUI();
    }

    public void JoinViaCode()
    {
        if (TxtInviteCode.text.Length != 6)
            return;

        WindowConnecting.Show();
        // Shows the connecting window; the join result comes back through sessionJoined, which
        // hides it again on failure.
        GameVars.Session.JoinSessionSteam(TxtInviteCode.text, sessionJoined);
    }

    void FriendJoinRequested()
    {
        Debug.LogWarning("Join a Friend's Game");
        WindowConnecting.Show();
        GameVars.Session.JoinSessionSteam(sessionJoined);
    }

    public void Join()
    {
        if (!canClickAButton() || CharacterDatabase.Instance.CharacterCount == 0)
            return;

        ClickedSomething = true;

        foreach (var toggle in CharacterGroup.ActiveToggles())
        {
            int id = toggle.GetComponent<UICharacterSelect_Unit>().CharacterID;
            Debug.Log("Clicked on play. Choosed character #" + id);

            PlayerPrefs.SetInt("CharacterListLastID", CharacterList.GetID());
            m_MPMode = false;
            LoadingScreen.WaitForLoading = true;
            LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_INGAME, true, () =>
            {
                SceneManager.UnloadSceneAsync(CGlobals.SCENE_MENU_MAIN);

                // After joining the server with the chosen character, the temporary levels are
                // cleared with null.
                GameVars.Session.JoinSteamGameServer(CharacterDatabase.Instance.getCharacter(id));
                CharacterDatabase.Instance.setTemporaryLevels(null);
            });

            break;
        }
    }

    public void CancelJoin()
    {
        Debug.LogWarning("CancelJoin");
        // Leaves the Steam lobby, clears the temporary levels and leaves multiplayer mode, then
        // reloads the list to match.
        SteamHub.Lobby_LeaveActive();
        CharacterDatabase.Instance.setTemporaryLevels(null);
        m_MPMode = false;
        updateUI();
        CharacterList.Reload();
    }

    void sessionJoined(bool b)
    {
        Debug.LogWarning("sessionJoined [" + b + "]");
        // Success moves to the second stage, the level list; failure shows a lobby-not-found error
        // and hides the connecting window.
        if (b)
            GameVars.Session.RetrieveLevelList(levelListRetrieved);
        else
        {
            WindowDialog.Instance.OpenErrorWindow(UIManager.GetLngInterface("Error.LobbyNotFound"));
            WindowConnecting.Hide();
        }
    }

    void levelListRetrieved(bool b)
    {
        Debug.LogWarning("levelListRetrieved [" + b + "]");
        // On success the list is reloaded and the screen enters multiplayer mode; on failure the
        // lobby is left. The connecting window is hidden either way.
        if (b)
        {
            CharacterList.Reload();
            m_MPMode = true;
            updateUI();
        }
        else
            SteamHub.Lobby_LeaveActive();

        WindowConnecting.Hide();
    }

    // BUTTON PRESS EVENTS
    public void OnToggleRoadmap()
    {
        // Toggles the roadmap panel, which Awake hides.
        GORoadmap.SetActive(!GORoadmap.activeSelf);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void OpenDiscord()
    {
        // Opens a page in the default browser; the handlers below do the same for other pages.
        Application.OpenURL("http://discord.gg/EXAMPLE");
    }

    public void OpenTwitter()
    {
        Application.OpenURL(CGlobals.URL_TWITTER);
    }

    public void OpenSteam()
    {
        Application.OpenURL(CGlobals.URL_STEAMGROUP);
    }

    public void OpenWWW()
    {
        Application.OpenURL("http://www.studio.example/");
    }
}
