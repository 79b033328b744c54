/*
 * Shows one playing card in the UI. FillData maps the card's byte value to a sprite name, loads
 * the sprite through CardAssets and turns on a mask when the card matches the current room's Horse
 * value. Selection raises the card image with a short tween, a separate call tints it gray, and
 * clicks are passed to ClickEventHandler. ShowElement and HideElement both clear the selection
 * flags and reset the image position before changing visibility.
 */
using DG.Tweening;
using GameCommon.Common;
using GameWorld.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
    public sealed class CardElement : MonoBehaviour
    {
        /// <summary>
        /// CardGroupElement assigns this in Awake; while it is null, clicks are ignored.
        /// </summary>
        public Action<CardElement> ClickEventHandler = null;
        public bool cardSelectTag = false;

        public CardData CurData { get { return cardData; } }

        public bool Selected { get { return isSelect; } }

        public bool Active { get { return gameObject.activeSelf; } }

        public RectTransform CardRTF { get { return cardImage.rectTransform; } }

        [SerializeField]
        private Image cardImage;

        [SerializeField]
        private GameObject horseMask;

        CardData cardData;

        bool isSelect = false;

        Vector3 defaultPos = Vector3.zero;

        Vector3 selectPos = Vector3.zero;

        static Sprite[] cardSprites;

        public void OnCradClicked()
        {
            if (ClickEventHandler != null)
            {
                ClickEventHandler(this);
            }
        }

        public void FillData(CardData data)
        {
            cardData = data;
            cardImage.sprite = GetCardSprite(cardData.BaseCard);

            var needShowHorseMask = false;
            var room = GameRoom.GetCurRoomData();
            // When Index is -1 or there is no current room, the horse mask stays off, even if
            // BaseCard equals Horse.
            if (data.Index != -1 && room != null)
            {
                if (data.BaseCard == room.Horse)
                {
                    needShowHorseMask = true;
                }
            }

            // The mask object is optional; without it the horse check has no visible effect.
            if (horseMask != null)
            {
                horseMask.SetActive(needShowHorseMask);
            }

            ShowElement();
        }

        public void ShowElement()
        {
            isSelect = false;
            cardSelectTag = false;
            cardImage.rectTransform.localPosition = Vector3.zero;
            ChangeActive(gameObject, true);
        }

        public void HideElement()
        {
            isSelect = false;
            cardSelectTag = false;
            cardImage.rectTransform.localPosition = Vector3.zero;
            ChangeActive(gameObject, false);
        }

        public void ChangeSelect(bool value)
        {
            isSelect = value;
            if (isSelect)
            {
                // Only the image moves, 30 units up over 0.15 seconds, so the element's own
                // transform keeps its position.
                cardImage.rectTransform.DOLocalMoveY(30f, 0.15f);
            }
            else
            {
                cardImage.rectTransform.DOLocalMoveY(0f, 0.15f);
            }
        }

        public void ChangeCardSelectShow(bool select)
        {
            if (select)
            {
                cardImage.color = Color.gray;
            }
            else
            {
                cardImage.color = Color.white;
            }
        }

        private void ChangeActive(GameObject go, bool active)
        {
            if (go.activeSelf == active)
            {
                return;
            }
            go.SetActive(active);
        }

        private Sprite GetCardSprite(byte card)
        {
            string spriteName = string.Empty;
            if (CardHelper.IsJoker(card))
            {
                // Jokers choose between the two joker sprites by comparing masked bits of the card
                // against CardHelper.BlackJokerColor.
                var jokerColor = (byte)((card >> 4) & 12);
                if (jokerColor == CardHelper.BlackJokerColor)
                    spriteName = "001";
                else
                    spriteName = "002";
            }
            else if (card == 0)
            {
                spriteName = "000";
            }
            else
            {
                // The suit is raised by one and the number is padded to two digits, so color 0
                // with number 5 gives the name "105".
                var colorSymbol = (byte)(CardHelper.GetColor(card) + 1);
                var numberSymbol = CardHelper.GetNumber(card);
                spriteName = colorSymbol.ToString() + numberSymbol.ToString("00");
            }

            var sprite = CardAssets.LoadCard(spriteName);
            if (sprite == null)
            {
                // A missing sprite is only logged; null is still returned and assigned to the
                // image.
                Debug.LogWarningFormat("Can not found out sprite: {0}", spriteName);
            }

            return sprite;
        }
    }
}
