/*
 * Shows a fixed row of card slots for a list of card data and relays clicks to its owner. Awake
 * routes each slot's click to CardClickEvent together with this group, and the element and clear
 * button raise ElementClickEvent and ClearAllEvent. FillData fills the slots in order, hides the
 * rest and rebuilds the layout. GetMaskValue packs the Index values of the current cards into a
 * long.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
	public sealed class CardGroupElement : MonoBehaviour
	{
		public Action<CardGroupElement, CardElement> CardClickEvent; 

		public Action<CardGroupElement> ElementClickEvent; 
		
		public Action<CardGroupElement, bool> ClearAllEvent; 
		
		public List<CardData> CurDatas { get; private set; } = new List<CardData>();

        public int CardCount { get { return cards.Length; } }

        /// <summary>
        /// 是否满牌
        /// </summary>
        public bool Full 
        { 
            get
            {
                // A list longer than the slots does not count as full, because the two counts must
                // be equal.
                return cards.Length == CurDatas.Count;
            }
        }

        [SerializeField]
        private CardElement[] cards;

        [SerializeField]
        private GameObject clearButton;
        
        [SerializeField]
        private LayoutGroup layoutGroup;

		private void Awake()
		{
			for (int i = 0; i < cards.Length; i++)
			{
				cards[i].ClickEventHandler = (card) =>
				{
					CardClickEvent?.Invoke(this, card);
				};
			}
		}

        /// <summary>
        /// 元素响应事件Method
        /// </summary>
        public void OnElementClicked(int idx)
        {
			ElementClickEvent?.Invoke(this);
        }
        
        /// <summary>
        /// 清空按钮响应事件
        /// </summary>
        public void OnClearButtonClicked()
        {
            ClearAllEvent?.Invoke(this, true);
        }
        
        /// <summary>
        /// 填放数据
        /// </summary>
        public void FillData(List<CardData> datas)
        {
            // The list is stored by reference. A null list is replaced with an empty one, so later
            // reads of CurDatas never see null.
            CurDatas = datas;
            if (CurDatas == null)
            {
                CurDatas = new List<CardData>();
            }
            
            for (int i = 0; i < cards.Length; i++)
            {
                if (i < CurDatas.Count)
                {
                    cards[i].FillData(CurDatas[i]);
                }
                else
                {
                    cards[i].HideElement();
                }
            }
            // The layout is rebuilt at once so that slot positions reflect the newly hidden and
            // shown cards in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
            if(CurDatas.Count == 0)
            {
                clearButton.SetActive(false);
            }
            else
            {
                clearButton.SetActive(true);
            }
        }
        
        /// <summary>
        /// 获取每张牌的值
        /// </summary>
        public void GetMaskValue(int beginIndex, ref long value)
        {
            // Packs each card Index into 4-bit fields from the top; with beginIndex 3, the first
            // card goes to shift (12-3-0)*4 = 36. Index must fit in 4 bits or it spills into the
            // neighbour.
            for (int i = 0; i < CurDatas.Count; i++)
            {
                var index =  CurDatas[i].Index;
                // Bits already in value are kept, so several calls with different beginIndex
                // values can fill one long.
                value |= (long)index << ((12 - beginIndex - i) * 4);
            }
        }
	}
}
