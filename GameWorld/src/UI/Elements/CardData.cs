/*
 * Wraps a card byte together with a position index and reorders lists of such cards for display as
 * a combo. SortByCombo loads every card byte into the shared CardHelper.TempSet before sorting, so
 * the comparer can consult the whole set; for straights and straight flushes it may then move the
 * leading card to the end.
 */
using GameCommon.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameWorld.UI.Elements
{
    public sealed class CardData
    {
        /// <summary>
        /// Stays -1 when the card is built through the single-argument constructor.
        /// </summary>
        private int cardIndex;
        public int Index
        {
            get
            {
                return cardIndex;
            }
        }

        private byte baseCard;      //牌的序号
        public byte BaseCard
        {
            get
            {
                return baseCard;
            }
        }

        private long baseMask;

        public CardData(byte card)
        {
            FillData(-1, card);
        }

        public CardData(int index, byte card)
        {
            FillData(index, card);
        }

        /// <summary>
        /// Derives the combo type from the cards themselves with ComboCardParser.Parse, then uses
        /// the two-argument overload.
        /// </summary>
        public static void SortByCombo(List<CardData> dataList)
        {
            List<byte> cardList = new List<byte>();
            for (int i = 0; i < dataList.Count; i++)
            {
                cardList.Add(dataList[i].BaseCard);
            }
            ComboCardType comboType = ComboCardParser.Parse(cardList);
            SortByCombo(dataList, comboType);
        }

        public static void SortByCombo(List<CardData> dataList, ComboCardType comboType)
        {
            List<byte> cardList = new List<byte>();
            for (int i = 0; i < dataList.Count; i++)
            {
                cardList.Add(dataList[i].BaseCard);
            }
            // The reset and fill must come before Sort, because SortByComboCompare reads TempSet;
            // stale contents from an earlier call would change the order.
            CardHelper.TempSet.Reset();
            CardHelper.TempSet.Bring(cardList);
            dataList.Sort((a, b) =>
            {
                return CardHelper.SortByComboCompare(a.BaseCard, b.BaseCard);
            });

            // Reads dataList[0], so a straight must hold at least one card.
            if (comboType == ComboCardType.Straight || comboType == ComboCardType.StraightFlush)
            {
                var bottomCard = dataList[0];
                if ((bottomCard.BaseCard & 0x0F) == 0x0E)
                {
                    foreach (var card in dataList)
                    {
                        if (CardHelper.IsJoker(card.BaseCard))
                        {
                            continue;
                        }
                        else
                        {
                            // Jokers are skipped. For example, a sorted straight whose first card
                            // has low nibble 0x0E and which also holds a non-joker with low nibble
                            // 0x05 gets that first card moved to the end. If every non-joker has a
                            // nibble of 0x0A or more, the order is left unchanged.
                            if ((card.BaseCard & 0x0F) < 0x0A)
                            {
                                dataList.RemoveAt(0);
                                dataList.Add(bottomCard);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void FillData(int index, byte card)
        {
            cardIndex = index;
            baseCard = card;
        }
    }
}
