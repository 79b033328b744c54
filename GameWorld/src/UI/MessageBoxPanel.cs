/*
 * Dispatches string commands that arrive as the first element of requestDataArray. The commands
 * show or stop a delayed waiting indicator, show a MessageBoxData on the default or topmost
 * message element, or hide both. Unrecognised command strings are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UISystem;
using GameWorld.UI.Elements;


namespace GameWorld.UI
{
    public sealed class MessageBoxPanel : UIPanel
    {
        /// <summary>
        /// Get the default message box element.
        /// </summary>
        [SerializeField]
        private MessageBoxElement defaultMessage;

        /// <summary>
        /// Get or the topmost message box element
        /// </summary>
        [SerializeField]
        private MessageBoxElement topMostMessage;

        [SerializeField]
        private float tweenDuration = 2f;

        [SerializeField]
        private GameObject waittingRoot;
        [SerializeField]
        private Image waittingImage;
        private Tweener waittingTween;

        private Coroutine waitCoroutine = null;

        protected override bool OnPrepared()
        {
            base.OnPrepared();
            //Do nothing

            return true;
        }

        protected override void OnCommanding()
        {
            // For "default" and "topmost" the second element must be a MessageBoxData, or the cast
            // throws.
            string type = ((object[])requestDataArray)[0].ToString();

            if(type == "wait")
            {
                // A second "wait" starts nothing while one is pending or the indicator is already
                // visible.
                if (waitCoroutine == null && !waittingRoot.gameObject.activeSelf)
                {
                    waitCoroutine = StartCoroutine(ShowWaiting());
                }
            }
            else if(type == "stopwait")
            {
                // Stopping the pending coroutine keeps the indicator from appearing after this
                // stop.
                if (waitCoroutine != null)
                {
                    StopCoroutine(waitCoroutine);
                    waitCoroutine = null;
                }

                HideWaiting();
            }
            else if(type == "default")
            {
                var message = (MessageBoxData)((object[])requestDataArray)[1];
                defaultMessage?.ShowMessage(message);
            }
            else if(type == "topmost")
            {
                var message = (MessageBoxData)((object[])requestDataArray)[1];
                topMostMessage?.ShowMessage(message);
            }
            else if(type == "hideallmsg")
            {
                defaultMessage?.HideMessage();
                topMostMessage?.HideMessage();
            }
        }

        /// <summary>
        /// The indicator shows only after 0.2 seconds, so a wait stopped sooner never shows it.
        /// Clearing waitCoroutine afterwards lets a later "wait" start again once the indicator is
        /// hidden.
        /// </summary>
        private IEnumerator ShowWaiting()
        {
            yield return new WaitForSeconds(0.2f);

            waittingRoot?.gameObject.SetActive(true);

            waitCoroutine = null;
        }

        private void HideWaiting()
        {
            waittingRoot?.gameObject.SetActive(false);
        }
    }
}
