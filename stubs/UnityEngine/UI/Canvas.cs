// Stand-in for the Unity engine's UI (not the real engine): Canvas, the root of what the text screen shows.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }
    }
}
