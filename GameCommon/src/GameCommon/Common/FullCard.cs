/*
 * Holds a thirteen-card special hand with its type, keeping its cards sorted from highest to
 * lowest number, then color, so two hands of the same type compare card by card.
 */
using System;
using System.Collections.Generic;

namespace GameCommon.Common
{
	///<summary>
	///组合牌
	///</summary>
	public class FullCard : IComparable<FullCard>
	{
		///<summary>类型</summary>
		public FullCardType Type
		{
			get { return fullType; }
		}
		///<summary>车牌类点</summary>
		private FullCardType fullType = FullCardType.Unknown;
		///<summary>规则类点由高到低的牌</summary>
		private List<byte> cardList = new List<byte>();

		///<summary>构造</summary>
		public FullCard(ICollection<byte> cards, FullCardType fullType)
		{
			this.fullType = fullType;
			cardList.AddRange(cards);
			cardList.Sort(CardHelper.CompareByDesc);
		}

		public int CompareTo(FullCard other)
		{
			//先比类型
			int result = fullType.CompareTo(other.fullType);
			if (result != 0x00) {
				return result;
			}

			int cardCount = cardList.Count;

			//若类型相同比数字
			for (int i = 0x00; i < cardCount; i++)
			{
				byte leftCard = cardList[i];
				byte rightCard = other.cardList[i];
				// The first differing card decides, by number then color; other must hold at least
				// as many cards.
				if (leftCard == rightCard)
				{
					continue;
				}
				return CardHelper.Compare(leftCard, rightCard);
			}

			return 0x00;
		}
	}

}
