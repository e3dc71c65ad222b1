/*
 * Declares the callbacks an anti-aliasing implementation receives: enabling with its owner,
 * disabling, and the per-camera pre-cull, post-render and render-image steps.
 */
namespace UnityStandardAssets.CinematicEffects
{
    public interface IAntiAliasing
    {
        void OnEnable(AntiAliasing owner);
        void OnDisable();
        void OnPreCull(UnityEngine.Camera camera);
        void OnPostRender(UnityEngine.Camera camera);
        void OnRenderImage(UnityEngine.Camera camera, UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination);
    }
}
