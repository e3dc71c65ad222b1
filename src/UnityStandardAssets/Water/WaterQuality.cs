/*
 * Ranks water quality by number: Low is 0, Medium 1 and High 2.
 */
namespace UnityStandardAssets.Water
{
    public enum WaterQuality
    {
        High    = 2,
        Medium  = 1,
        Low     = 0
    }
}
