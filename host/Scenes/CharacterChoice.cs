// The CharacterChoice scene: the character list, play/join/create buttons, the links, and the menus' dialog window.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CharacterChoice()
        {
            // Every control below hangs under the screen's own root object through t.
            CharacterChoiceScreen screen = Make<CharacterChoiceScreen>("CharacterChoiceScreen");
            Transform t = screen.transform;
            screen.WindowConnecting = Make<UIWindow>("WindowConnecting", t);
            screen.BtnCreate = MenuButton<UIButtonExtended>("BtnCreate", t, screen.CreateNewCharacter);
            screen.BtnPlay = MenuButton<UIButtonExtended>("BtnPlay", t, screen.Play);
            screen.GOMPExtension = Make("MPExtension", t);
            // Join and cancel sit under the MP extension, so switching GOMPExtension on or off
            // shows or hides both. No field keeps the cancel button, so it is reached only through
            // its click.
            screen.BtnJoin = MenuButton<UIButtonExtended>("BtnJoin", screen.GOMPExtension.transform, screen.Join);
            MenuButton<UIButtonExtended>("BtnCancelJoin", screen.GOMPExtension.transform, screen.CancelJoin);
            screen.GOInviteExtension = Make("InviteExtension", t);
            screen.TxtInviteCode = MenuInput("TxtInviteCode", screen.GOInviteExtension.transform, screen.InviteCodeChanged);
            screen.BtnJoinViaCode = MenuButton<UIButtonExtended>("BtnJoinViaCode", screen.GOInviteExtension.transform, screen.JoinViaCode);

            screen.CharacterGroup = Make<ToggleGroup>("CharacterList", t);
            // The character list and its toggle group share one object, and the list is handed
            // that group so its entries can join it.
            screen.CharacterList = screen.CharacterGroup.gameObject.AddComponent<UIAddCharacterList>();
            screen.CharacterList.Group = screen.CharacterGroup;

            screen.GORoadmap = Make("Roadmap", t);
            // None of these buttons is stored on the screen; each only calls the screen method
            // passed to it.
            MenuButton<Button>("BtnRoadmap", t, screen.OnToggleRoadmap);
            MenuButton<Button>("BtnExit", t, screen.Exit);
            MenuButton<Button>("BtnDiscord", t, screen.OpenDiscord);
            MenuButton<Button>("BtnTwitter", t, screen.OpenTwitter);
            MenuButton<Button>("BtnSteam", t, screen.OpenSteam);
            MenuButton<Button>("BtnWWW", t, screen.OpenWWW);
            // Facebook and YouTube go through URLButton instead of a screen method.
            MenuURLButton("BtnFacebook", t, URLButton.EURLType.Facebook);
            MenuURLButton("BtnYouTube", t, URLButton.EURLType.YouTube);

            // The dialog is built as a root object of its own, not under the character screen.
            MenuWindowDialog();
        }

        static void MenuURLButton(string name, Transform parent, URLButton.EURLType type)
        {
            Button button = Make<Button>(name, parent);
            URLButton url = button.gameObject.AddComponent<URLButton>();
            url.URLType = type;
            // The URLButton sits on the button's own object, and a click runs its OnOpen for the
            // link type set just above.
            button.onClick.AddListener(url.OnOpen);
        }

        /// <summary>The modal dialog the menu screens open (WindowDialog.Instance).</summary>
        static void MenuWindowDialog()
        {
            UIWindow window = Make<UIWindow>("WindowDialog");
            WindowDialog dialog = window.gameObject.AddComponent<WindowDialog>();
            Transform t = window.transform;
            dialog.TxtHeader = MenuText("TxtHeader", t);
            dialog.TxtText = MenuText("TxtText", t);
            dialog.BtnYes = MenuButton<Button>("BtnYes", t, dialog.ClickYes).gameObject;
            dialog.BtnNo = MenuButton<Button>("BtnNo", t, dialog.ClickNo).gameObject;
            // OK calls ClickYes as well, so a one-button dialog answers the same way as yes.
            dialog.BtnOK = MenuButton<Button>("BtnOK", t, dialog.ClickYes).gameObject;
            // Each button's label is a child named Text, built after the buttons so that their
            // transforms already exist.
            dialog.BtnYesText = MenuText("Text", dialog.BtnYes.transform);
            dialog.BtnNoText = MenuText("Text", dialog.BtnNo.transform);
            dialog.BtnOKText = MenuText("Text", dialog.BtnOK.transform);
        }
    }
}
