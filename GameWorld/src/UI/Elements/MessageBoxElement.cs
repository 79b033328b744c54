/*
 * Drives a message box. ShowMessage writes the title and text and shows one of two button layouts,
 * with the enter button placed left or right, while hiding the other. It also stores the enter and
 * cancel handlers with their argument arrays, toggles the close button and plays the DOTween show
 * animations under root. The click methods later call the stored handler with this box and its
 * stored arguments, or hide the box when no handler was given. A handler that wants the box closed
 * must therefore call HideMessage itself. Every ShowMessage call replaces all four stored values.
 */
using UnityEngine;
using UnityEngine.UI;
using GameWorld.Utilities;

namespace GameWorld.UI.Elements
{
    public sealed class MessageBoxElement : MonoBehaviour
    {
        /// <summary>
        /// One button layout. A null or empty label hides the matching button, so a layout can show
        /// one button or both.
        /// </summary>
        [System.Serializable]
        private sealed class ButtonElement
        {
            [SerializeField] private GameObject root;
            [SerializeField] private GameObject enterButton;
            [SerializeField] private Text enterText;
            [SerializeField] private GameObject cancelButton;
            [SerializeField] private Text cancelText;


            public void ShowElement(string enter = "确定", string cancel = "取消")
            {
                if (string.IsNullOrEmpty(enter))
                {
                    enterButton.SetActive(false);
                }
                else
                {
                    enterText.text = enter;
                    enterButton.SetActive(true);
                }

                if (string.IsNullOrEmpty(cancel))
                {
                    cancelButton.SetActive(false);
                }
                else
                {
                    cancelText.text = cancel;
                    cancelButton.SetActive(true);
                }
                root.SetActive(true);
            }

            public void HideElement()
            {
                root.SetActive(false);
            }
        }

        [SerializeField] private GameObject root;
        [SerializeField] private GameObject close;
        [SerializeField] private Text title;
        [SerializeField] private Text message;
        [SerializeField] private ButtonElement leftEnter;
        [SerializeField] private ButtonElement rightEnter;
        /// <summary>
        /// Filled by ShowMessage and read by the click methods. A null handler makes the click just
        /// hide the box.
        /// </summary>
        private System.Action<MessageBoxElement, object[]> enterButtonClickHandler;
        private object[] enterEventArgs;
        private System.Action<MessageBoxElement, object[]> cancelButtonClickHandler;
        private object[] cancelEventArgs;

        public void OnEnterButtonClicked()
        {
            if (enterButtonClickHandler != null)
            {
                enterButtonClickHandler(this, enterEventArgs);
            }
            else
            {
                HideMessage();
            }
        }

        public void OnCancelButtonClicked()
        {
            if (cancelButtonClickHandler != null)
            {
                cancelButtonClickHandler(this, cancelEventArgs);
            }
            else
            {
                HideMessage();
            }
        }

        public void OnClose()
        {
            HideMessage();
        }
        /// <summary>
        /// Gathers every tween component under root and hands them, with root, to
        /// DoTweenHelper.Hide, which handles the close animation and deactivation.
        /// </summary>
        public void HideMessage()
        {
            var anis = root.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Hide(anis, root);
        }

        /// <summary>
        /// Shows the left layout with a single enter button: the cancel label is null, so that
        /// button is hidden. It also passes no close button and no cancel handler.
        /// </summary>
        public void ShowEnterMessage(string message, string title = "提示", string leftName = "确定", System.Action<MessageBoxElement, object[]> leftHandler = null, object[] leftArgs = null)
        {
            ShowMessage(title, message, true, false, leftName, leftArgs, leftHandler, null, null, null);
        }

        public void ShowMessage(MessageBoxData data)
        {
            ShowMessage(data.title, data.message, data.isLeftEnter, data.showCloseButton,
                data.enterName, data.enterArgs, data.enterHandler,
                data.cancelName, data.cancelArgs, data.cancelHandler);
        }

        public void ShowMessage(string title, string message, bool isLeftEnter, bool showCloseButton, string enterName, object[] enterArgs, System.Action<MessageBoxElement, object[]> enterHandler, string cancelName, object[] cancelArgs, System.Action<MessageBoxElement, object[]> cancelHandler)
        {
            // Title and message Text references are optional; a box lacking either simply skips
            // that text.
            if(this.title != null)
            {
                this.title.text = title;
            }
            if (this.message != null)
            {
                this.message.text = message;
            }

            if(isLeftEnter)
            {
                // Both labels go to the same layout, so the enter and cancel buttons always appear
                // together in one layout.
                leftEnter?.ShowElement(enterName, cancelName);
                rightEnter?.HideElement();
            }
            else
            {
                rightEnter?.ShowElement(enterName, cancelName);
                leftEnter?.HideElement();
            }

            this.enterEventArgs = enterArgs;
            this.enterButtonClickHandler = enterHandler;
            this.cancelEventArgs = cancelArgs;
            this.cancelButtonClickHandler = cancelHandler;
            // The close button and root are activated before the show tweens are collected, so the
            // animations start from an active hierarchy.
            close?.SetActive(showCloseButton);
            root?.gameObject.SetActive(true);
            var anis = root.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(anis);
        }
    }
}
