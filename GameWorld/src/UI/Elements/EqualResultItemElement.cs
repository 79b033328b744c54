/*
 * Shows one combo result: a row of card faces plus an image for the combo type. The image's
 * DOTween animation either replays with a voice clip or jumps straight to its end. FillData must
 * run before ShowElement(true), because Play reads the combo type and sex that FillData stores.
 */
using UnityEngine;
using UnityEngine.UI;
using UISystem;
using System.Collections.Generic;
using GameCommon.Common;
using DG.Tweening;
using GameWorld.Utilities;

namespace GameWorld.UI.Elements
{
    public sealed class EqualResultItemElement : MonoBehaviour
    {
        [SerializeField]
        private CardElement[] cards;

        [SerializeField]
        private Image typeImage = null;

        /// <summary>
        /// Looked up from typeImage on first use and then reused by both ShowElement and Play.
        /// </summary>
        private DG.Tweening.Core.ABSAnimationComponent imageAnima;

        private FullCardType curType;
        private ComboCardType curComboType;

        /// <summary>
        /// Holds the caller's list itself, because FillData assigns the reference without copying
        /// it.
        /// </summary>
        public List<byte> CardListData { get; private set; } = new List<byte>();
        public int Weight { get; private set; } = 0;

        public int Sex { get; private set; } = 1;

        public void ShowElement(bool playMusic)
        {
            gameObject.SetActive(true);

            // With playMusic false the tween is completed instead, so the image appears already in
            // its final state and no audio plays.
            if (playMusic)
            {
                Play();
            }
            else
            {
                if (imageAnima == null)
                {
                    imageAnima = typeImage.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
                }

                if (imageAnima != null)
                {
                    imageAnima.tween.Complete();
                }
            }
        }

        public void FillData(List<byte> datas, ComboCardType type, int weight, bool male)
        {
            curComboType = type;
            CardListData = datas;
            Weight = weight;
            // True stores 1 and false stores 0; Play passes this value to PlayAudio together with
            // the combo type.
            Sex = male ? 1 : 0;
            for (int i = 0; i < cards.Length; ++i)
            {
                // Slots past the end of datas are hidden, so three bytes on a five-slot row fill
                // slots 0 to 2 and hide slots 3 and 4.
                if(i < datas.Count)
                {
                    cards[i].FillData(new CardData(i, datas[i]));
                }
                else
                {
                    cards[i].HideElement();
                }
            }

            // The combo sprite is loaded by the enum member's name and then resized to its native
            // size.
            typeImage.sprite = CardAssets.LoadCombo(type.ToString());
            typeImage.SetNativeSize();
        }

        public void HideElement()
        {
            gameObject.SetActive(false);
        }

        private void Play()
        {
            if (imageAnima == null)
            {
                imageAnima = typeImage.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
            }

            if (imageAnima != null)
            {
                imageAnima.tween.Restart(true);
            }

            if (GameWorld.audioManager != null)
            {
                GameWorld.audioManager.PlayAudio((int)curComboType, Sex);
            }
        }
    }
}
