// Stand-in for the Unity engine's UI (not the real engine): ScrollRect, moving its content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        // At local position (0, 0) the content shows its top-left; it slides by the part the viewport
        // hides: horizontal 0 = left edge shown, vertical 0 = bottom edge shown.
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }

        public float horizontalNormalizedPosition
        {
            get { float h = Hidden().x; return h > 0f ? Clamp01(-m_Content.localPosition.x / h) : 0f; }
            set
            {
                if (m_Content == null)
                    return;
                Vector3 p = m_Content.localPosition;
                p.x = -Hidden().x * Clamp01(value);
                m_Content.localPosition = p;
            }
        }

        public float verticalNormalizedPosition
        {
            get { float h = Hidden().y; return h > 0f ? 1f - Clamp01(m_Content.localPosition.y / h) : 1f; }
            set
            {
                if (m_Content == null)
                    return;
                Vector3 p = m_Content.localPosition;
                p.y = Hidden().y * (1f - Clamp01(value));
                m_Content.localPosition = p;
            }
        }

        private static float Clamp01(float v)
        {
            return v < 0f ? 0f : v > 1f ? 1f : v;
        }

        // How much of the content lies outside the viewport, per axis.
        private Vector2 Hidden()
        {
            if (m_Content == null)
                return Vector2.zero;
            RectTransform view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            Vector2 c = m_Content.sizeDelta, v = view != null ? view.sizeDelta : Vector2.zero;
            return new Vector2(c.x > v.x ? c.x - v.x : 0f, c.y > v.y ? c.y - v.y : 0f);
        }
    }
}
