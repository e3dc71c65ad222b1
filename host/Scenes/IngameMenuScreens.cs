// The IngameMenu scene's screen: IngameMenuScreen with its sounds and invite buttons.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameMenuScreens()
        {
            // Each sound is a separate child AudioSource assigned to the screen field of the same
            // name, so each one is reached through the screen.
            IngameMenuScreen screen = Make<IngameMenuScreen>("IngameMenuScreen");
            Transform t = screen.transform;
            screen.Sound_BuySuccess = Make<AudioSource>("Sound_BuySuccess", t);
            screen.Sound_SellSuccess = Make<AudioSource>("Sound_SellSuccess", t);
            screen.Sound_Fail = Make<AudioSource>("Sound_Fail", t);
            screen.Sound_ActionBarError = Make<AudioSource>("Sound_ActionBarError", t);
            screen.Sound_CraftingStart = Make<AudioSource>("Sound_CraftingStart", t);
            screen.Sound_CraftingSuccess = Make<AudioSource>("Sound_CraftingSuccess", t);
            // Both invite buttons call the screen on click, and the screen keeps each button's
            // GameObject rather than the Button component.
            Button invite = Make<Button>("BtnFriendInvite", t);
            invite.onClick.AddListener(screen.BtnInviteFriends);
            screen.BtnFriendInvite = invite.gameObject;
            Button code = Make<Button>("BtnInviteCode", t);
            code.onClick.AddListener(screen.BtnShowInviteCode);
            screen.BtnInviteCode = code.gameObject;
            // Exit only needs its click listener, so no screen field keeps a reference to it.
            Make<Button>("BtnExit", t).onClick.AddListener(screen.BtnExit);
        }
    }
}
