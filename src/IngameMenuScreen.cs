/*
 * Runs the in-game menu: it plays short UI sound effects, shows the invite buttons and wires menu
 * buttons to session, dialog and crafting-window calls. A static Instance is set in Awake, so
 * other code reaches the live menu through IngameMenuScreen.Instance. The host-disconnect handler
 * is subscribed on the shared session in Awake and removed in OnDestroy, so the session never
 * keeps calling a destroyed menu. The character window hooks the current player's equipment change
 * event only while it is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IngameMenuScreen : MonoBehaviour {
    // Instance of this class
    public static IngameMenuScreen Instance;

    // Soundeffects
    public AudioSource Sound_BuySuccess;
    public AudioSource Sound_SellSuccess;
    public AudioSource Sound_Fail;
    public AudioSource Sound_ActionBarError;
    public AudioSource Sound_CraftingStart;
    public AudioSource Sound_CraftingSuccess;

    // Buttons
    public GameObject BtnFriendInvite;
    public GameObject BtnInviteCode;

    // Unity functions
    public void Awake() {
        Instance = this;
        GameVars.Session.OnHostDisconnectedWhilePlaying += OnHostDisconnectedWhilePlaying;
    }

    public void OnDestroy() {
        GameVars.Session.OnHostDisconnectedWhilePlaying -= OnHostDisconnectedWhilePlaying;
    }

    // Events
    private void OnHostDisconnectedWhilePlaying() {
        // Client sessions ignore this event; on other sessions it posts an error to the player's
        // chat and hides both invite buttons.
        if (GameVars.Session.IsClient) return;
        ChatManager.Instance.SendCommandResponse(EntityManager.getCurrentPlayer(), UIManager.GetLngInterface("Error.HostConnectionInterrupted"));
        BtnFriendInvite.SetActive(false);
        // The invite-code button copies the friend-invite button's state, so the two are always
        // shown or hidden together.
        BtnInviteCode.SetActive(BtnFriendInvite.activeSelf);
    }

    // Button functions
    public void UpdateButton() {
        // Friend invites are offered only to the server running a Steam account that owns the
        // active Steam lobby.
        BtnFriendInvite.SetActive(GameVars.Session.IsServer && GameVars.Account.UsingSteamAccount && SteamHub.LobbyActive != null && SteamHub.LobbyActive.IsOwner);
        BtnInviteCode.SetActive(BtnFriendInvite.activeSelf);
    }

    public void CharacterWindow(UIWindow window, UIWindow.VisualState state, bool b) {
        if (EntityManager.getCurrentPlayer() == null) return;
        // Shown re-renders the face image and starts listening for equipment changes; any other
        // state stops listening, so the handler is attached only while the window is visible.
        if (state == UIWindow.VisualState.Shown) {
            HumanFacecamHelper.Instance.RenderImage();
            EntityManager.getCurrentPlayer().Equipment.OnInventoryChanged += OnInventoryChanged;
        } else {
            EntityManager.getCurrentPlayer().Equipment.OnInventoryChanged -= OnInventoryChanged;
        }
    }

    private void OnInventoryChanged(object sender, InventoryChangedEventArgs e) {
        HumanFacecamHelper.Instance.RenderImage();
    }

    public void BtnInviteFriends() {
        GameVars.Session.OpenFriendWindow();
    }

    public void BtnShowInviteCode() {
        WindowDialog.Instance.OpenMessageWindow(UIManager.GetLngInterface("Header.InviteCode"), GameVars.Session.InviteCode);
    }

    public void BtnExit() {
        GameVars.Session.BackToMainMenu(EErrorType.NoError);
    }

    public void ToggleCraftingWindow() {
        // Toggles on the crafting window's own IsShowing flag rather than on state kept here.
        if (!WindowCrafting.Instance.IsShowing) BaseManager<CraftingWindowManager>.Instance.OpenWindowSelf();
        else BaseManager<CraftingWindowManager>.Instance.CloseWindow();
    }

    public void PlaySound_BuySuccess() { playSound(Sound_BuySuccess); }
    public void PlaySound_SellSuccess() { playSound(Sound_SellSuccess); }
    public void PlaySound_Fail() { playSound(Sound_Fail); }
    public void PlaySound_ActionBarError() { playSound(Sound_ActionBarError); }
    public void PlaySound_CraftingStart() { playSound(Sound_CraftingStart); }
    public void PlaySound_CraftingSuccess() { playSound(Sound_CraftingSuccess); }

    private void playSound(AudioSource audio) {
        if (audio == null) return;
        // Stopping first makes a repeated trigger restart the clip from the beginning instead of
        // being ignored.
        if (audio.isPlaying) audio.Stop();
        // The source is moved to the camera's current position before playing, so the effect
        // sounds at the viewer's location.
        audio.transform.position = CameraController.Instance.Position;
        audio.Play();
    }
}
