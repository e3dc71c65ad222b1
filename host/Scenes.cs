// The scenes' contents: one short table a scene, the root objects and the fields the scripts read.
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static void Build(string scene)
        {
            switch (scene)
            {
                case "MainMenu":
                    Make("MainMenuScreen").AddComponent<MainMenuScreen>();
                    break;
            }
        }

        /// <summary>A root object, inactive until its fields are wired (Awake runs on SetActive(true)).</summary>
        static GameObject Make(string name, Transform parent = null)
        {
            GameObject obj = new GameObject(name);
            if (parent != null) obj.transform.SetParent(parent, false);
            return obj;
        }
    }
}
