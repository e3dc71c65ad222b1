// The scenes' contents: one short table a scene (host/Scenes/), the root objects and the fields the scripts read.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public static void Build(string scene)
        {
            switch (scene)
            {
                case "MainMenu": MainMenu(); break;
                case "LoadingScreen": LoadingScreen(); break;
                case "CharacterChoice": CharacterChoice(); break;
                case "CharacterCreation": CharacterCreation(); break;
                case "Ingame": IngameSession(); IngameWorld(); IngameHud(); break;
                case "IngameMenu": IngameMenuScreens(); IngameMenuWindows(); IngameMenuChat(); IngameMenuHud(); break;
                default:
                    if (TestScene != null) TestScene(scene);
                    break;
            }
        }

        /// <summary>A scene that holds one component by name, as Unity opens a test scene (set by whoever runs one).</summary>
        public static Action<string> TestScene;

        static partial void MainMenu();
        static partial void LoadingScreen();
        static partial void CharacterChoice();
        static partial void CharacterCreation();
        static partial void IngameSession();
        static partial void IngameWorld();
        static partial void IngameHud();
        static partial void IngameMenuScreens();
        static partial void IngameMenuWindows();
        static partial void IngameMenuChat();
        static partial void IngameMenuHud();

        /// <summary>An object under the parent (a root object when none).</summary>
        public static GameObject Make(string name, Transform parent = null)
        {
            GameObject obj = new GameObject(name);
            if (parent != null) obj.transform.SetParent(parent, false);
            return obj;
        }

        /// <summary>An object with one component, returned for its fields to be wired.</summary>
        public static T Make<T>(string name, Transform parent = null) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }
    }
}
