// Stand-in for the Unity engine's UI (not the real engine): InputField, showing its text in textComponent.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                // Unity also applies the character limit and content-type validation before
                // storing; this stub stores the value as given.
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Nothing in this stub invokes onEndEdit, while Unity's InputField fires it when editing
        /// ends.
        /// </summary>
        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        // The label shows the text; the placeholder shows only while the text is empty.
        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (m_Placeholder != null)
                m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
