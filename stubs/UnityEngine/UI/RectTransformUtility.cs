// Stand-in for the Unity engine (UnityEngine.RectTransformUtility): screen point to a point on a RectTransform's plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Screen-space overlay: the screen point looks along +z (a camera is not projected through here).
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(Vector3.forward, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            worldPoint = origin + Vector3.forward * t;
            return true;
        }
    }
}
