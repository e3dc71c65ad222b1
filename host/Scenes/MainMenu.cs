using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void MainMenu()
        {
            Make<MainMenuScreen>("MainMenuScreen");
        }
    }
}
