using System;
using UnityEngine;

namespace UISystem
{
    /// <summary>
    /// Base of the panels. UIManager runs the requests made to a panel through the steps below;
    /// a panel is shown while its GameObject is active.
    /// </summary>
    public abstract class UIPanel : MonoBehaviour
    {
        public event Action Prepared;
        public event Action Initialized;
        public event Action Showed;

        /// <summary>
        /// The first data item of the request being run, null when it carries none.
        /// </summary>
        protected object requestData = null;

        /// <summary>
        /// The data items of the request being run, as the caller passed them (null stays null).
        /// </summary>
        protected object[] requestDataArray = null;

        private bool initialized = false;

        public void Show()
        {
            UIManager.Show(name);
        }

        public void Hide()
        {
            UIManager.Hide(name);
        }

        /// <summary>
        /// A panel the scene holds starts with this component disabled; enabling it prepares it.
        /// UIManager prepares the panels it loads itself.
        /// </summary>
        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Runs once: OnPrepared, then Prepared and Initialized. A failed OnPrepared is tried again
        /// at the next request.
        /// </summary>
        internal bool Initialize()
        {
            if (initialized)
            {
                return true;
            }

            if (!OnPrepared())
            {
                Debug.LogErrorFormat("Panel '{0}' failed to prepare.", name);
                return false;
            }

            initialized = true;
            if (Prepared != null)
            {
                Prepared();
            }
            if (Initialized != null)
            {
                Initialized();
            }
            return true;
        }

        internal void RunShow(object[] datas)
        {
            SetRequest(datas);
            OnRequestShow();
            OnRefreshing();
            gameObject.SetActive(true);
            OnShowing();
            OnShowed();
            if (Showed != null)
            {
                Showed();
            }
        }

        internal void RunHide(object[] datas)
        {
            SetRequest(datas);
            OnRequestHide();
            OnHiding();
            gameObject.SetActive(false);
            OnHided();
        }

        internal void RunRefresh(object[] datas)
        {
            SetRequest(datas);
            OnRefreshing();
        }

        internal void RunCommand(object[] datas)
        {
            SetRequest(datas);
            OnCommanding();
        }

        private void SetRequest(object[] datas)
        {
            requestDataArray = datas;
            requestData = datas != null && datas.Length > 0 ? datas[0] : null;
        }

        /// <summary>
        /// Returns false when the panel cannot work yet.
        /// </summary>
        protected virtual bool OnPrepared()
        {
            return true;
        }

        /// <summary>
        /// Fills the panel from the request data: by Show (before it is active) and by Refresh.
        /// </summary>
        protected virtual void OnRefreshing() { }

        protected virtual void OnCommanding() { }

        protected virtual void OnRequestShow() { }

        /// <summary>
        /// The panel is active from here on.
        /// </summary>
        protected virtual void OnShowing() { }

        protected virtual void OnShowed() { }

        protected virtual void OnRequestHide() { }

        protected virtual void OnHiding() { }

        /// <summary>
        /// The panel is inactive from here on.
        /// </summary>
        protected virtual void OnHided() { }
    }
}
