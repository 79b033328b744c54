// Stand-in for the Unity engine's UI (not the real engine): Toggle and ToggleGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null)
                    m_Group.Unregister(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.Register(this);
                    if (m_IsOn)
                        m_Group.NotifyToggleOn(this);
                }
            }
        }

        // Fires onValueChanged only on a change; a group that may not be empty keeps its last toggle on.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                // Unity also requires the group itself to be active and enabled before the group
                // rules apply; this stub checks only the toggle's own active state.
                bool grouped = m_Group != null && IsActive();
                if (!value && grouped && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this))
                    return;
                m_IsOn = value;
                if (value && grouped)
                    m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            group = m_Group;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_Group != null)
                m_Group.Unregister(this);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
                isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        // Filled while toggles are enabled (null in a view asset, so clones never share it).
        private List<Toggle> m_Toggles;

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        internal void Register(Toggle toggle)
        {
            if (m_Toggles == null)
                m_Toggles = new List<Toggle>();
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        internal void Unregister(Toggle toggle)
        {
            if (m_Toggles != null)
                m_Toggles.Remove(toggle);
        }

        internal bool AnyOtherOn(Toggle toggle)
        {
            return m_Toggles != null && m_Toggles.Exists(t => t != toggle && t.isOn);
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles != null && m_Toggles.Exists(t => t.isOn);
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            // Unity throws an ArgumentException when the toggle is not registered in the group;
            // this stub accepts it and switches every registered toggle off.
            if (m_Toggles == null)
                return;
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t != toggle)
                    t.isOn = false;
            }
        }
    }
}
