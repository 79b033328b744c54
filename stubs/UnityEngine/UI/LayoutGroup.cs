// Stand-in for the Unity engine's UI (not the real engine): layout groups and LayoutRebuilder.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // Rebuilt each frame before the screen would be drawn, as the engine does for dirty layouts.
        protected virtual void LateUpdate()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

        internal abstract void Arrange();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        // Sizes itself to its active children (laid end to end with spacing, centred across) and
        // places them from its left or top edge.
        protected void Arrange(bool vertical)
        {
            RectTransform rt = rectTransform;
            float length = 0f, across = 0f;
            int count = 0;
            for (int i = 0; i < rt.childCount; i++)
            {
                RectTransform child = rt.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                    continue;
                LayoutRebuilder.ForceRebuildLayoutImmediate(child);
                Vector2 s = child.sizeDelta;
                length += (vertical ? s.y : s.x) + (count++ > 0 ? m_Spacing : 0f);
                across = System.Math.Max(across, vertical ? s.x : s.y);
            }
            Vector2 pivot = rt.pivot;
            // Unlike Unity, where a layout group never sets its own size and a ContentSizeFitter
            // does, the group here takes the size of its children.
            rt.sizeDelta = vertical ? new Vector2(across, length) : new Vector2(length, across);
            float at = vertical ? length * (1f - pivot.y) : -length * pivot.x;
            for (int i = 0; i < rt.childCount; i++)
            {
                RectTransform child = rt.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                    continue;
                Vector2 s = child.sizeDelta, cp = child.pivot;
                Vector3 p = child.localPosition;
                if (vertical)
                {
                    p.y = at - s.y * (1f - cp.y);
                    // Children are always centred across the group, unlike Unity, which aligns
                    // them by childAlignment, upper left by default, and adds padding.
                    p.x = (0.5f - pivot.x) * across + (cp.x - 0.5f) * s.x;
                    at -= s.y + m_Spacing;
                }
                else
                {
                    p.x = at + s.x * cp.x;
                    p.y = (0.5f - pivot.y) * across + (cp.y - 0.5f) * s.y;
                    at += s.x + m_Spacing;
                }
                child.localPosition = p;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange() { Arrange(false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange() { Arrange(true); }
    }

    public static class LayoutRebuilder
    {
        // A layout group arranges its children (rebuilt first); a lone Text takes its preferred size.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            LayoutGroup group = layoutRoot.GetComponent<LayoutGroup>();
            if (group != null && group.enabled)
            {
                group.Arrange();
                return;
            }
            Text text = layoutRoot.GetComponent<Text>();
            if (text != null && text.enabled)
                layoutRoot.sizeDelta = new Vector2(text.preferredWidth, text.preferredHeight);
        }
    }
}
