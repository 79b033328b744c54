/*
 * Popup showing a head element's nickname, IP, player id and avatar, with DOTween effects on its
 * children played on show and hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UISystem;
using GameProtocol.Protocols;
using DG.Tweening;
using GameWorld.Utilities;

namespace GameWorld.UI.Elements
{
    public class PlayerInfoPopupElement : MonoBehaviour
    {
        [SerializeField]
        private RawImage headImage;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text idText;
        [SerializeField]
        private Text ipText;

        public void HideElement()
        {
            var effects = gameObject.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Hide(effects, gameObject);
        }

        /// <summary>
        /// Requires elem.PlayerInfo to be set, as it is on an occupied seat.
        /// </summary>
        public void ShowElement(PlayerHeadElement elem)
        {
            nameText.text = elem.PlayerInfo.Nick;
            ipText.text = elem.PlayerInfo.Ip;
            idText.text = elem.PlayerInfo.PlayerId.ToString();
            headImage.texture = elem.Head.texture;

            // The popup is activated before its effects are collected, because
            // GetComponentsInChildren skips inactive objects by default.
            gameObject.SetActive(true);

            var effects = gameObject.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(effects);
        }
    }
}
