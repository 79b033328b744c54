// Stand-in for the Unity engine's UI (not the real engine): Text, with a size estimate for layout.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private float m_LineSpacing = 1f;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }

        // What a reader sees: rich text tags removed.
        internal static string Plain(string text)
        {
            return Tags.Replace(text ?? string.Empty, string.Empty);
        }

        // Half the font size per narrow character and the full size per wide (CJK) one.
        public virtual float preferredWidth
        {
            get
            {
                float best = 0f;
                foreach (string line in Plain(m_Text).Replace("\r", "").Split('\n'))
                {
                    float w = 0f;
                    foreach (char c in line)
                        w += c < '\u2E80' ? m_FontSize * 0.5f : m_FontSize;
                    if (w > best)
                        best = w;
                }
                return best;
            }
        }

        public virtual float preferredHeight
        {
            get { return Plain(m_Text).TrimEnd('\r', '\n').Split('\n').Length * m_FontSize * m_LineSpacing; }
        }
    }
}
