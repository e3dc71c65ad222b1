// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects.SunShafts, CinematicEffects.AntiAliasing): camera effects that keep their settings; render nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
    }
}

namespace UnityStandardAssets.CinematicEffects
{
    public class AntiAliasing : MonoBehaviour { }
}
