// The Ingame scene's HUD part: the main camera the HUD, the settings and the player follow.
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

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
            // The orbit's inspector values: distance, height and pitch range, damping (with zero damping it never leaves the origin).
            controller.StartDistance = 5f; controller.MinDistance = 2f; controller.MaxDistance = 10f;
            controller.MinHeight = 1f; controller.MaxHeight = 3f; controller.TargetHeightOffset = 1.5f;
            controller.MinAngle = -30f; controller.MaxAngle = 60f;
            controller.DampingMovementFactor = 10f; controller.DampingRotationFactor = 10f;
            // The far plane the quality sets (every layer drawn up to it) and the sun and moon shafts.
            CameraSetup setup = camera.AddComponent<CameraSetup>();
            (setup.SunShafts, setup.MoonShafts) = (camera.AddComponent<SunShafts>(), camera.AddComponent<SunShafts>());
            setup.CullDistanceFactor = Enumerable.Repeat(1f, 32).ToArray();
        }
    }
}
