// Stand-in for the Unity engine's UI (not the real engine): RectTransformUtility.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Canvases here are drawn over the screen, so a screen point is a world point on the
        // rectangle's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}
