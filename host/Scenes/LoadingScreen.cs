// The LoadingScreen scene: the screen that covers scene changes, its background, black overlay and hints.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void LoadingScreen()
        {
            global::LoadingScreen screen = Make<global::LoadingScreen>("LoadingScreen");
            screen.Background = Make("Background", screen.transform);
            screen.BlackScreen = Make<Image>("BlackScreen", screen.transform);
            screen.Hints = new GameObject[3];
            for (int i = 0; i < screen.Hints.Length; i++)
            {
                screen.Hints[i] = Make("Hint" + i, screen.Background.transform);
                screen.Hints[i].SetActive(false);
            }
        }
    }
}
