/*
 * Lets the player split a dealt hand into three card groups (first, mid, last) and submit the
 * arrangement. FillData decodes the two masks into card bytes, sorts them descending and assigns
 * them to the CardElement children gathered in Awake. All of those start in curActiveCards, the
 * pool of unplaced cards. Cards are chosen by pointer down/drag/up box selection or by combo-type
 * buttons that cycle through suggestions cached in cardTypeDic. Clicking a group moves the
 * selection into it, and when the unplaced cards exactly fill the next unfilled group they are
 * placed automatically. Once all three groups are full the apply buttons appear, and OnApplyClick
 * packs the groups into one mask for GameServer.RequestConfirmRound.
 */
using GameCommon.Common;
using GameProtocol.Protocols;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
    /// <summary>
    /// 出牌控件
    /// </summary>
    public sealed class PutCardElement : MonoBehaviour
    {

        [SerializeField] private GameObject animRoot;
        [SerializeField] private GameObject cardRoot;
        [SerializeField] private GameObject btnRoot;

        [SerializeField] private CardGroupElement firstGroup;
        [SerializeField] private CardGroupElement midGroup;
        [SerializeField] private CardGroupElement lastGroup;
        [SerializeField] private GameObject buttons;

        /// <summary>
        /// Set by FillData and used to convert pointer positions in OnDrag and OnUp, so FillData
        /// must run before any drag.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Gathered in Awake. FillData fills them by position from the decoded list, so that list
        /// needs at least as many entries as there are CardElement children.
        /// </summary>
        private CardElement[] cards;
        private List<CardElement> curActiveCards = new List<CardElement>();            //当前可以点击的卡牌列表
        private List<CardElement> selectCards = new List<CardElement>();            //当前已选中的卡牌列表

        private HorizontalLayoutGroup layoutGroup;
        private Vector3 downPoint = Vector3.zero;
        private List<byte> opCards = new List<byte>();

        /// <summary>
        /// Index k holds the button that fires value k (see Awake). Refresh indexes this list by
        /// (int)ComboCardType, so the enum values must line up with the button order.
        /// </summary>
        private List<Button> cardTypeBtns = new List<Button>();
        private Dictionary<ComboCardType, CacheComboCardData> cardTypeDic = new Dictionary<ComboCardType, CacheComboCardData>();
        /// <summary>
        /// The combo type last chosen by button. It decides whether a click advances to the next
        /// suggestion or shows the current one.
        /// </summary>
        private int selectTypeIndex = 0;

        /// <summary>
        /// Masks from the last FillData, compared by IsSameHand. HideElement zeroes them so the
        /// next hand is treated as new.
        /// </summary>
        private long lastMask1;
        private long lastMask2;

        /// <summary>
        /// Read by OnTweenComplete so that only a hide animation deactivates the object.
        /// </summary>
        private bool needHide = false;

        /// <summary>
        /// Value 0 asks the server to confirm the round with mask 0. Any other value is a
        /// ComboCardType. Clicking the same type again advances its suggestion with MoveNext;
        /// switching type shows that type's current suggestion with GetCard. Example: with two
        /// pairs cached, Pair clicks give suggestion 0, then 1, then 0 again. Refresh disables
        /// buttons whose cache is empty, so a suggestion reached by a button is non-null.
        /// </summary>
        public void OnCardTypeButtonClicked(int value)
        {
            if (value == 0)
            {
                GameServer.Instance.RequestConfirmRound(0);
            }
            else
            {
                var isMove = true;
                if (selectTypeIndex != value)
                {
                    selectTypeIndex = value;
                    isMove = false;
                }

                var type = (ComboCardType)value;
                CacheComboCardData data;
                if (cardTypeDic.TryGetValue(type, out data))
                {
                    var suggestion = isMove ? data.MoveNext() : data.GetCard();
                    // Cards in the suggestion are selected and every other unplaced card is
                    // deselected, so the selection ends up equal to the suggestion.
                    for (var i = 0; i < curActiveCards.Count; i++)
                    {
                        var card = curActiveCards[i];
                        if (suggestion.Contains(card.CurData.BaseCard))
                        {
                            AddSelectCard(card);
                        }
                        else
                        {
                            RemoveSelectCard(card);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the last clear refreshes, so the buttons are recomputed once after all three groups
        /// are emptied.
        /// </summary>
        public void OnCleanAllCardClick()
        {
            OnClearGroupCard(firstGroup, false);
            OnClearGroupCard(midGroup, false);
            OnClearGroupCard(lastGroup, true);
        }

        /// <summary>
        /// Each group writes its cards into the shared mask starting at an index offset by the
        /// cards of the groups before it. Example: if first holds 3 cards and mid holds 5, mid
        /// starts at 3 and last at 8.
        /// </summary>
        public void OnApplyClick()
        {
            long mask = 0;
            int index = 0;
            firstGroup.GetMaskValue(index, ref mask);
            index += firstGroup.CurDatas.Count;
            midGroup.GetMaskValue(index, ref mask);
            index += midGroup.CurDatas.Count;
            lastGroup.GetMaskValue(index, ref mask);

            GameServer.Instance.RequestConfirmRound(mask);
        }

        public void OnBackGroundClicked()
        {
            CleanUpSelectCards();
        }

        public void OnTweenComplete()
        {
            Debug.Log("------------>>>>>> OnTweenComplete" + needHide);
            if (needHide)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true when the masks equal the ones last filled, meaning the hand is the same.
        /// </summary>
        public bool IsSameHand(long mask1, long mask2)
        {
            if (lastMask1 == mask1 && lastMask2 == mask2)
                return true;
            return false;
        }

        /// <summary>
        /// CardData.Index keeps each card's position in decoded order, while the display order is
        /// descending after the sort. The pools and selection are reset, all groups are emptied,
        /// Refresh recomputes the type buttons and the apply buttons stay hidden until the groups
        /// are full again.
        /// </summary>
        public void FillData(PlayerCardData cardData, Canvas canvas)
        {
            lastMask1 = cardData.Mask1;
            lastMask2 = cardData.Mask2;
            this.canvas = canvas;
            var cardList = CardHelper.ExtractCardList(cardData.Mask1, cardData.Mask2, 13);
            List<CardData> cardDataList = new List<CardData>();
            for (var i = 0; i < cardList.Count; i++)
            {
                var card = cardList[i];
                var cardItemData = new CardData(i, card);
                cardDataList.Add(cardItemData);
            }

            cardDataList.Sort((x, y) =>
            {
                return CardHelper.CompareByDesc(x.BaseCard, y.BaseCard);
            });

            curActiveCards.Clear();
            selectCards.Clear();
            for (var i = 0; i < cards.Length; i++)
            {
                cards[i].FillData(cardDataList[i]);
                curActiveCards.Add(cards[i]);
            }

            firstGroup.FillData(null);
            midGroup.FillData(null);
            lastGroup.FillData(null);

            Refresh();

            buttons.SetActive(false);
        }

        public void ShowElement()
        {
            needHide = false;
            this.gameObject.SetActive(true);

            animRoot.SetActive(true);
            var anims = animRoot.GetComponents<DG.Tweening.Core.ABSAnimationComponent>();
            Utilities.DoTweenHelper.Show(anims);
        }

        /// <summary>
        /// Without animation the object is deactivated at once; otherwise needHide lets
        /// OnTweenComplete deactivate it when the hide tween ends.
        /// </summary>
        public void HideElement(bool hasAnim)
        {
            needHide = true;
            lastMask1 = 0;
            lastMask2 = 0;
            if (hasAnim)
            {
                var anims = animRoot.GetComponents<DG.Tweening.Core.ABSAnimationComponent>();
                Utilities.DoTweenHelper.Hide(anims, animRoot);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The last Button under btnRoot is bound to value 0 and stored first; each earlier button
        /// i gets value i+1 and is stored next. Example: with four buttons, the fourth fires 0 and
        /// sits at index 0, the first fires 1 at index 1. This pairing lets Refresh find buttons by
        /// type value.
        /// </summary>
        private void Awake()
        {
            layoutGroup = cardRoot.GetComponent<HorizontalLayoutGroup>();

            var typeButtons = btnRoot.GetComponentsInChildren<Button>();
            var button = typeButtons[typeButtons.Length - 1];
            button.onClick.AddListener(() => OnCardTypeButtonClicked(0));
            cardTypeBtns.Add(button);
            for (var i = 0; i < typeButtons.Length - 1; i++)
            {
                button = typeButtons[i];
                var value = i + 1;
                button.onClick.AddListener(() => OnCardTypeButtonClicked(value));
                cardTypeBtns.Add(button);
            }

            cards = cardRoot.GetComponentsInChildren<CardElement>();
            buttons?.SetActive(false);

            // Every group reports card clicks, clear-all requests and clicks on the group itself
            // back to this element.
            firstGroup.CardClickEvent = OnGroupCardClicked;
            firstGroup.ClearAllEvent = OnClearGroupCard;
            firstGroup.ElementClickEvent = OnGroupClicked;

            midGroup.CardClickEvent = OnGroupCardClicked;
            midGroup.ClearAllEvent = OnClearGroupCard;
            midGroup.ElementClickEvent = OnGroupClicked;

            lastGroup.CardClickEvent = OnGroupCardClicked;
            lastGroup.ClearAllEvent = OnClearGroupCard;
            lastGroup.ElementClickEvent = OnGroupClicked;

            lastMask1 = 0;
            lastMask2 = 0;
        }

        /// <summary>
        /// With a selection, clicking a card inside a group moves the selection into that group, or
        /// drops the selection if the group is full. Without a selection, the clicked card leaves
        /// the group and returns to the unplaced pool.
        /// </summary>
        private void OnGroupCardClicked(CardGroupElement groupElement, CardElement element)
        {
            //若有选中牌，则优先处理换牌
            if (selectCards.Count != 0)
            {
                //如果隔板满了
                if (groupElement.Full)
                {
                    CleanUpSelectCards();
                }
                else
                {
                    FillCardGroupElementBySelect(groupElement);
                }
            }
            else
            {
                groupElement.CurDatas.Remove(element.CurData);
                element.HideElement();

                ChangeCardActive(element.CurData, true);
                Refresh();
            }
            CheckReady();
        }

        /// <summary>
        /// Returns every card in the group to the pool, empties the group, hides the apply buttons
        /// and drops the selection. The refresh flag lets callers clear several groups and refresh
        /// once.
        /// </summary>
        private void OnClearGroupCard(CardGroupElement element, bool refresh)
        {
            var datas = element.CurDatas;
            for (var i = 0; i < datas.Count; i++)
            {
                ChangeCardActive(datas[i], true);
            }
            element.FillData(null);
            buttons?.SetActive(false);
            CleanUpSelectCards();

            if (refresh)
            {
                Refresh();
            }
        }

        private void OnGroupClicked(CardGroupElement element)
        {
            FillCardGroupElementBySelect(element);
            CheckReady();
        }

        /// <summary>
        /// Sorts the selection with CardHelper.Compare and adds only as many cards as the group has
        /// free slots. Example: a group with CardCount 5 that already holds 2 takes the first 3 of
        /// 4 selected cards. The leftover card stays in the pool and is deselected by
        /// CleanUpSelectCards.
        /// </summary>
        private void FillCardGroupElementBySelect(CardGroupElement elem)
        {
            if (selectCards.Count == 0) return;
            selectCards.Sort((x, y) => CardHelper.Compare(x.CurData.BaseCard, y.CurData.BaseCard));
            List<CardData> finalCardDatas = elem.CurDatas;
            int cardCount = elem.CardCount - finalCardDatas.Count;
            for (int i = 0; i < selectCards.Count; i++)
            {
                if (i >= cardCount) break;
                finalCardDatas.Add(selectCards[i].CurData);
                ChangeCardActive(selectCards[i], false);
            }

            var datas = new List<CardData>();
            // A single card skips SortByCombo and is used as is.
            if (finalCardDatas.Count > 1)
            {
                CardData.SortByCombo(finalCardDatas);
                datas.AddRange(finalCardDatas);
            }
            else
            {
                datas.Add(finalCardDatas[0]);
            }
            elem.FillData(datas);
            CleanUpSelectCards();

            // AutoPutCard may call this method again for a later group. When it returns true every
            // group is full, so the Refresh below is skipped.
            var autoPlaced = AutoPutCard();

            // The first group is re-sorted once the mid group is known, because its combo type is
            // judged against the mid group.
            if (firstGroup.Full && midGroup.Full)
            {
                SortFirstCardByMid();
            }

            if (autoPlaced) return;

            Refresh();
        }

        //保证头墩必须小于中墩
        private void SortFirstCardByMid()
        {
            // ComboCardParser.ParseHead decides the first group's type with the mid combo as
            // context, and the first group is then redrawn in that combo order.
            var firstCards = firstGroup.CurDatas;
            var cardList = new List<byte>();
            for (int i = 0; i < firstCards.Count; i++)
            {
                cardList.Add(firstCards[i].BaseCard);
            }
            var midCards = midGroup.CurDatas;
            var midCardList = new List<byte>();
            for (int i = 0; i < midCards.Count; i++)
            {
                midCardList.Add(midCards[i].BaseCard);
            }
            var midType = ComboCardParser.Parse(midCardList);
            var mid = new ComboCard(midCardList, midType);
            var firstType = ComboCardParser.ParseHead(cardList, mid);

            CardData.SortByCombo(firstCards, firstType);
            firstGroup.FillData(firstCards);
        }

        /// <summary>
        /// Walks the groups in order. At the first group that is not full, it places all unplaced
        /// cards there if its free slots equal their count, and otherwise returns false. Placing
        /// goes through FillCardGroupElementBySelect, which can re-enter this method for the next
        /// group. activeSize is read once at entry. Example: first and mid full, last has 3 free
        /// slots and 3 cards remain, so those 3 go to last and the method returns true. Reaching
        /// the end disables every type button.
        /// </summary>
        private bool AutoPutCard()
        {
            int activeSize = curActiveCards.Count;
            if (!firstGroup.Full)
            {
                if (firstGroup.CardCount - firstGroup.CurDatas.Count == activeSize)
                {
                    for (var i = 0; i < curActiveCards.Count; i++)
                    {
                        AddSelectCard(curActiveCards[i]);
                    }
                    FillCardGroupElementBySelect(firstGroup);
                }
                else
                {
                    return false;
                }
            }

            if (!midGroup.Full)
            {
                if (midGroup.CardCount - midGroup.CurDatas.Count == activeSize)
                {
                    for (var i = 0; i < curActiveCards.Count; i++)
                    {
                        AddSelectCard(curActiveCards[i]);
                    }
                    FillCardGroupElementBySelect(midGroup);
                }
                else
                {
                    return false;
                }
            }

            if (!lastGroup.Full)
            {
                if (lastGroup.CardCount - lastGroup.CurDatas.Count == activeSize)
                {
                    for (var i = 0; i < curActiveCards.Count; i++)
                    {
                        AddSelectCard(curActiveCards[i]);
                    }
                    FillCardGroupElementBySelect(lastGroup);
                }
                else
                {
                    return false;
                }
            }

            for (int i = 0; i < cardTypeBtns.Count; i++)
            {
                cardTypeBtns[i].interactable = false;
            }

            CheckReady();

            return true;
        }

        /// <summary>
        /// The apply buttons appear only when all three groups are full; their visibility also
        /// locks pointer selection in OnDown and OnUp.
        /// </summary>
        private void CheckReady()
        {

            if (firstGroup.Full && midGroup.Full && lastGroup.Full)
            {
                buttons?.SetActive(true);
            }
            else
            {
                buttons?.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the selected look on each selected card before emptying the list, so no card
        /// stays highlighted.
        /// </summary>
        public void CleanUpSelectCards()
        {
            for (var i = 0; i < selectCards.Count; i++)
            {
                selectCards[i].ChangeSelect(false);
            }
            selectCards.Clear();
        }

        /// <summary>
        /// Ignored while the apply buttons are shown. Tags the pressed card and records the screen
        /// position as the drag origin.
        /// </summary>
        public void OnDown(CardElement card)
        {
            if (buttons.activeSelf)
                return;
            card.cardSelectTag = true;
            downPoint = Input.mousePosition;
        }

        /// <summary>
        /// Converts the drag origin and the current pointer onto the canvas plane. The rectangle
        /// keeps a signed size, and MarkCardsInRect's Overlaps(..., true) accepts negative width or
        /// height, so dragging left or down still works.
        /// </summary>
        public void OnDrag(CardElement card)
        {
            Vector3 downWorldPoint, currentWorldPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.transform as RectTransform, downPoint, canvas.worldCamera, out downWorldPoint);
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out currentWorldPoint);
            MarkCardsInRect(new Rect(downWorldPoint, currentWorldPoint - downWorldPoint));
        }

        /// <summary>
        /// Toggles each tagged card instead of setting it, so a drag across already selected cards
        /// deselects them. Tags and drag highlights are cleared on every unplaced card.
        /// </summary>
        public void OnUp(CardElement card)
        {
            if (buttons.activeSelf)
                return;
            downPoint = Vector2.zero;

            Vector3 upWorldPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out upWorldPoint);
            for (int i = 0; i < curActiveCards.Count; i++)
            {
                var elem = curActiveCards[i];
                elem.ChangeCardSelectShow(false);
                if (elem.cardSelectTag)
                {
                    elem.ChangeSelect(!elem.Selected);
                    if (elem.Selected)
                    {
                        AddSelectCard(elem);
                    }
                    else
                    {
                        selectCards.Remove(elem);
                    }
                }
                elem.cardSelectTag = false;
            }
        }

        /// <summary>
        /// Retags every unplaced card on each drag update, so the tags always match the current
        /// rectangle.
        /// </summary>
        private void MarkCardsInRect(Rect dragRect)
        {
            var count = curActiveCards.Count;
            for (var i = 0; i < count; i++)
            {
                var item = curActiveCards[i];
                var cardRect = GetWorldRect(item.CardRTF);
                if (i != count - 1)
                {
                    // Every card except the last is widened by the layout spacing scaled to world
                    // size, so a drag through the gap to a card's right still hits that card.
                    cardRect.xMax += layoutGroup.spacing * item.CardRTF.lossyScale.x;
                }
                if (cardRect.Overlaps(dragRect, true))
                {
                    item.ChangeCardSelectShow(true);
                    item.cardSelectTag = true;
                }
                else
                {
                    item.ChangeCardSelectShow(false);
                    item.cardSelectTag = false;
                }
            }
        }

        /// <summary>
        /// GetWorldCorners returns corner 0 at bottom-left and corner 2 at top-right, which give
        /// the origin and size of the rectangle.
        /// </summary>
        private Rect GetWorldRect(RectTransform rtf)
        {
            Vector3[] corners = new Vector3[4];
            rtf.GetWorldCorners(corners);
            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }

        /// <summary>
        /// Button 0 is enabled only when the room has SpecialCard set and FullCardParser recognises
        /// the unplaced cards. Every combo type button is then enabled exactly when its rebuilt
        /// cache holds at least one suggestion.
        /// </summary>
        private void Refresh()
        {
            List<byte> list = new List<byte>();
            for (int i = 0; i < curActiveCards.Count; i++)
            {
                var card = curActiveCards[i];
                list.Add(card.CurData.BaseCard);
            }

            var room = GameRoom.GetCurRoomData();
            if (room.SpecialCard)
            {
                FullCardType type = FullCardParser.Parse(list);
                if (type != FullCardType.Unknown)
                {
                    cardTypeBtns[0].interactable = true;
                    Debug.LogFormat("fullCardType : {0}", type);
                }
                else
                {
                    cardTypeBtns[0].interactable = false;
                }
            }
            else
            {
                cardTypeBtns[0].interactable = false;
            }

            GenerateCardCache(list);
            var iter = cardTypeDic.GetEnumerator();
            while (iter.MoveNext())
            {
                var key = (int)iter.Current.Key;
                var btn = cardTypeBtns[key];
                if (iter.Current.Value.Count == 0)
                {
                    btn.interactable = false;
                }
                else
                {
                    btn.interactable = true;
                }
            }
        }

        /// <summary>
        /// Loops over the integer range from Pair to FiveOfKind inclusive, so that range must cover
        /// the listed combo types. Cache objects are reused, and Init resets each index, so
        /// suggestion cycling restarts whenever the pool changes.
        /// </summary>
        private void GenerateCardCache(List<byte> list)
        {
            int start = (int)ComboCardType.Pair;
            int end = (int)ComboCardType.FiveOfKind;
            for (int i = start; i <= end; i++)
            {
                var type = (ComboCardType)i;
                CacheComboCardData data;
                if (cardTypeDic.TryGetValue(type, out data))
                {
                    data.Init(GetComboList(type, list));
                }
                else
                {
                    data = new CacheComboCardData();
                    data.Init(GetComboList(type, list));
                    cardTypeDic.Add(type, data);
                }
            }
        }

        /// <summary>
        /// Holds the suggestions for one combo type as card byte lists plus a cursor into them.
        /// </summary>
        private sealed class CacheComboCardData
        {
            private List<List<byte>> comboList = new List<List<byte>>();
            private int index = 0;
            public int Count
            {
                get
                {
                    return comboList.Count;
                }
            }

            public void Init(List<long> data)
            {
                index = 0;
                comboList.Clear();
                for (int i = 0; i < data.Count; i++)
                {
                    var mask = data[i];

                    // Each generated mask is turned back into a card byte list so it can be
                    // matched against CardData.BaseCard.
                    comboList.Add(CardHelper.ExtractCardList(mask, 0));
                }
            }

            public List<byte> GetCard()
            {
                if (comboList.Count == 0)
                {
                    return null;
                }

                return comboList[index];
            }

            public List<byte> MoveNext()
            {
                // Wraps around. Example: with three suggestions the index goes 0, 1, 2, 0.
                index = (index + 1) % comboList.Count;

                return GetCard();
            }
        }

        /// <summary>
        /// The default branch returns an empty list, so any type in the loop range without a case
        /// gets an empty cache and a disabled button.
        /// </summary>
        private List<long> GetComboList(ComboCardType type, List<byte> cardList)
        {
            switch (type)
            {
                case ComboCardType.Pair:
                    return ComboGenerator.GeneratePairs(cardList);
                case ComboCardType.TwoPair:
                    return ComboGenerator.GenerateTwoPairs(cardList);
                case ComboCardType.Three:
                    return ComboGenerator.GenerateThrees(cardList);
                case ComboCardType.Straight:
                    return ComboGenerator.GenerateStraights(cardList);
                case ComboCardType.Flush:
                    return ComboGenerator.GenerateFlushes(cardList);
                case ComboCardType.FullHouse:
                    return ComboGenerator.GenerateFullHouses(cardList);
                case ComboCardType.Quads:
                    return ComboGenerator.GenerateQuads(cardList);
                case ComboCardType.StraightFlush:
                    return ComboGenerator.GenerateStraightFlushes(cardList);
                case ComboCardType.FiveOfKind:
                    return ComboGenerator.GenerateFiveOfKind(cardList);
                default:
                    return new List<long>();
            }
        }

        /// <summary>
        /// Searches all cards, placed or not, and returns the first whose byte matches.
        /// </summary>
        private CardElement GetCardElement(byte baseCard)
        {
            for (var i = 0; i < cards.Length; i++)
            {
                var item = cards[i];
                if (item.CurData.BaseCard == baseCard)
                {
                    return item;
                }
            }
            return null;
        }

        private void AddSelectCard(byte baseCard)
        {
            var card = GetCardElement(baseCard);
            if (card == null) return;
            AddSelectCard(card);
        }

        /// <summary>
        /// A card already selected is ignored, so the list holds no duplicates.
        /// </summary>
        private void AddSelectCard(CardElement elem)
        {
            if (selectCards.Contains(elem)) return;
            elem.ChangeSelect(true);
            selectCards.Add(elem);
        }

        private void RemoveSelectCard(byte baseCard)
        {
            var card = GetCardElement(baseCard);
            if (card == null) return;
            RemoveSelectCard(card);
        }

        private void RemoveSelectCard(CardElement elem)
        {
            elem.ChangeSelect(false);
            selectCards.Remove(elem);
        }

        /// <summary>
        /// Matches by CardData reference rather than by byte value, and stops at the first match.
        /// </summary>
        private void ChangeCardActive(CardData data, bool active)
        {
            for (var i = 0; i < cards.Length; i++)
            {
                var cardElement = cards[i];
                if (cardElement.CurData == data)
                {
                    ChangeCardActive(cardElement, active);
                    break;
                }
            }
        }

        /// <summary>
        /// Activating shows the card and returns it to the pool. Deactivating removes it from the
        /// pool, clears its selected look and hides it.
        /// </summary>
        private void ChangeCardActive(CardElement elem, bool active)
        {
            if (active)
            {
                elem.ShowElement();
                curActiveCards.Add(elem);
            }
            else
            {
                curActiveCards.Remove(elem);
                elem.ChangeSelect(false);
                elem.HideElement();
            }
        }

    }
}
