// Stand-in for the Unity engine's UI (not the real engine): Slider.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        // Clamped to the range (rounded with wholeNumbers); fires onValueChanged only on a change.
        private void Set(float input)
        {
            // With minValue above maxValue, this always yields minValue (min 5, max 1, input 10
            // gives 5), while Unity's Mathf.Clamp gives maxValue, 1, for that input.
            float v = Math.Max(m_MinValue, Math.Min(m_MaxValue, input));
            if (m_WholeNumbers)
                v = (float)Math.Round(v);
            if (v == m_Value)
                return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }
}
