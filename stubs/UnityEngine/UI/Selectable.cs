// Stand-in for the Unity engine's UI (not the real engine): Selectable and Button.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        /// <summary>
        /// Unity also returns false when a parent CanvasGroup blocks interaction; this stub checks
        /// only the interactable flag.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        // A left press on an active, interactable control.
        internal bool Accepts(PointerEventData eventData)
        {
            return eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
                m_OnClick.Invoke();
        }
    }
}
