// The Ingame scene's HUD part: the main camera the HUD, the settings and the player follow.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void IngameHud()
        {
            GameObject camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            CameraController controller = camera.AddComponent<CameraController>();
            controller.ProfileDefault = new UnityEngine.Rendering.PostProcessing.PostProcessProfile { name = "ProfileDefault" };
            controller.ProfileDead = new UnityEngine.Rendering.PostProcessing.PostProcessProfile { name = "ProfileDead" };
        }
    }
}
