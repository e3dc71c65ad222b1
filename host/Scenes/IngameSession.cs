// The Ingame scene's session objects: the screen StartSession looks up and the announcements.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameSession()
        {
            Make<IngameScreen>("IngameScreen").AudioMusic = Make<AudioSource>("AudioMusic");
            // The announcements live here, so a headless server (no IngameMenu) has them too.
            ScreenAnnouncement screen = Make("ScreenAnnouncement").AddComponent<CanvasGroup>().gameObject.AddComponent<ScreenAnnouncement>();
            screen.MainCanvasGroup = screen.GetComponent<CanvasGroup>();
            screen.ScreenText = Make<TMPro.TextMeshProUGUI>("ScreenText", screen.transform);
            Make<ReceiveAnnouncement>("ReceiveAnnouncement");
        }
    }
}
