/*
 * Holds a group of cards with its type, assigning every joker a card and sorting the list in combo
 * order on construction. Groups compare by type, then number by number in that order, then a group
 * using jokers ranks below one without, then color by color, and finally by card count.
 */
using System;
using System.Collections.Generic;

namespace GameCommon.Common
{
	///<summary>
	///组合牌
	///</summary>
	public class ComboCard : IComparable<ComboCard>
	{
		///<summary>比较器</summary>
		public static bool operator <(ComboCard x, ComboCard y)
		{
			return x.CompareTo(y) < 0;
		}

		///<summary>比较器</summary>
		public static bool operator >(ComboCard x, ComboCard y)
		{
			return x.CompareTo(y) > 0;
		}

		///<summary>牌数组</summary>
		public List<byte> CardList
		{
			get { return cardList; }
		}

		///<summary>类型</summary>
		public ComboCardType Type
		{ 
			get { return comboType; }
		}
		///<summary>组合牌类型</summary>
		private ComboCardType comboType = ComboCardType.Unknown;
		///<summary>牌数组</summary>
		private List<byte> cardList = new List<byte>();

		///<summary>构造</summary>
		public ComboCard(ICollection<byte> cards, ComboCardType comboType)
		{
			this.comboType = comboType;
			cardList.AddRange(cards);
			// Jokers must get their cards before sorting so they sort under the numbers they stand
			// for.
			CardHelper.DetermineJoker(cardList, comboType);
			CardHelper.SortByCombo(cardList, comboType);
		}

		public int CompareTo(ComboCard other)
		{
			int leftCount = cardList.Count;
			int rightCount = other.cardList.Count;

			if (leftCount == 0x03 && rightCount == 0x03)
			{
				// Between two three-card groups a Three is treated as index 9, above Straight and
				// Flush, so it beats those in a three-card group.
				int comboTypeIndex = (int)comboType;
				if (comboType == ComboCardType.Three)
				{
					comboTypeIndex = 9;
				}
				int otherCardTypeIndex = (int)other.comboType;
				if (other.comboType == ComboCardType.Three)
				{
					otherCardTypeIndex = 9;
				}

				int resultIndex = comboTypeIndex.CompareTo(otherCardTypeIndex);
				if (resultIndex != 0x00)
				{
					return resultIndex;
				}
			}
			else
			{
				//先比类型
				int result = comboType.CompareTo(other.comboType);
				if (result != 0x00)
				{
					return result;
				}
			}

			//两副牌中个数小的那一个
			int minCardCount = Math.Min(leftCount, rightCount);
			//若类型相同比数字
			for (int i = 0x00; i < minCardCount; i++)
			{
				// Positions line up because both lists are in combo order, larger groups first, so
				// group numbers are compared before kickers.
				byte leftCard = cardList[i];
				byte rightCard = other.cardList[i];
				int compareResult = CardHelper.NumberCompare(leftCard, rightCard);
				if (compareResult != 0x00)
				{
					return compareResult;
				}
			}

			// 将带王的那一个放在没有王的那一个前面
			if (CardHelper.HasJoker(cardList))
			{
				// Ties in number go against the group using jokers: -1 ranks this one lower.
				if (!CardHelper.HasJoker(other.cardList)) {
					return -1;
				}
			}
			else if (CardHelper.HasJoker(other.cardList))
			{
				return 1;
			}

			//若还相同，比花色
			for (int i = 0x00; i < minCardCount; i++)
			{
				byte leftCard = cardList[i];
				byte rightCard = other.cardList[i];
				int compareResult = CardHelper.ColorCompare(leftCard, rightCard);
				if (compareResult != 0x00)
				{
					return compareResult;
				}
			}

			// Only when every compared card ties does the longer list rank higher.
			return leftCount.CompareTo(rightCount);
		}

		///<summary>按牌比</summary>
		public int CompareTo(IList<byte> cards)
		{
			// Same order without the type step; cards must already be in combo order, as
			// ComboCardParser sorts them, for positions to line up.
			int leftCount = cardList.Count;
			int rightCount = cards.Count;

			int minCardCount = Math.Min(leftCount, rightCount);
			for (int i = 0x00; i < minCardCount; i++)
			{
				byte leftCard = cardList[i];
				byte rightCard = cards[i];
				int compareResult = CardHelper.NumberCompare(leftCard, rightCard);
				if (compareResult != 0x00)
				{
					return compareResult;
				}
			}

			// 将带王的那一个放在没有王的那一个前面
			if (CardHelper.HasJoker(cardList))
			{
				if (!CardHelper.HasJoker(cards))
				{
					return -1;
				}
			}
			else if (CardHelper.HasJoker(cards))
			{
				return 1;
			}

			for (int i = 0x00; i < minCardCount; i++)
			{
				byte leftCard = cardList[i];
				byte rightCard = cards[i];
				int compareResult = CardHelper.ColorCompare(leftCard, rightCard);
				if (compareResult != 0x00)
				{
					return compareResult;
				}
			}

			return leftCount.CompareTo(rightCount);
		}
	}

}
