/*
 * Classifies hands: Parse names the best type of a five-card hand, ParseHead the type of a
 * three-card head limited by the middle group. Both load one shared CardSet and then run the Is
 * checks, which read that set, strongest type first, so the first match wins and jokers act as
 * wildcards throughout.
 */
using System;
using System.Collections.Generic;

namespace GameCommon.Common
{
	///<summary>
	///五张组合牌解析器
	///</summary>
	public static class ComboCardParser
	{
		///<summary>牌组</summary>
		private static CardSet cardSet = new CardSet();
		///<summary>临时牌列表</summary>
		private static List<byte> tempCardList = new List<byte>();

		///<summary>解析组合牌类型</summary>
		public static ComboCardType Parse(ICollection<byte> cards)
		{
			// Any count other than five is Unknown without further checks.
			if (cards.Count != 0x05)
			{
				return ComboCardType.Unknown;
			}

			cardSet.Reset();
			cardSet.Bring(cards);

			var result = ComboCardType.Unknown;
			// Checks go from FiveOfKind down to Pair in enum order, so a hand is not named below a
			// type it also fits.
			if (IsFiveOfKind())
			{
				result = ComboCardType.FiveOfKind;
			}
			else if (IsStraightFlush())
			{
				result = ComboCardType.StraightFlush;
			}
			else if (IsQuads())
			{
				result = ComboCardType.Quads;
			}
			else if (IsFullHouse())
			{
				result = ComboCardType.FullHouse;
			}
			else if (IsFlush(0x05))
			{
				result = ComboCardType.Flush;
			}
			else if (IsStraight(0x05))
			{
				result = ComboCardType.Straight;
			}
			else if (IsThree())
			{
				result = ComboCardType.Three;
			}
			else if (IsTwoPair())
			{
				result = ComboCardType.TwoPair;
			}
			else if (IsPair())
			{
				result = ComboCardType.Pair;
			}

			return result;
		}

		///<summary>解析头墩</summary>
		public static ComboCardType ParseHead(ICollection<byte> cards, ComboCard middle)
		{
			if (cards.Count != 0x03)
			{
				return ComboCardType.Unknown;
			}

			cardSet.Reset();
			cardSet.Bring(cards);

			var result = ComboCardType.Unknown;

			// A head may be a flush or straight only when the middle group is at least that type;
			// with no middle it can only be Three, Pair or Unknown.
			if (IsThree())
			{
				result = ComboCardType.Three;
			}
			else if (middle != null)
			{
				if (middle.Type >= ComboCardType.Flush)
				{
					if (IsFlush(0x03))
					{
						// Against a flush middle, a flush head must rank lower; otherwise it may
						// still count as a straight.
						if (middle.Type == ComboCardType.Flush)
						{
							if (Compare(middle, cards, ComboCardType.Flush) > 0)
							{
								result = ComboCardType.Flush;
							}
							else if (IsStraight(3))
							{
								result = ComboCardType.Straight;
							}
						}
						else
						{
							result = ComboCardType.Flush;
						}
					}
					else if (IsStraight(0x03))
					{
						result = ComboCardType.Straight;
					}
				}
				else if (middle.Type >= ComboCardType.Straight)
				{
					if (IsStraight(0x03))
					{
						// Against a straight middle, a straight head must rank lower to count.
						if (middle.Type == ComboCardType.Straight)
						{
							if (Compare(middle, cards, ComboCardType.Straight) > 0)
							{
								result = ComboCardType.Straight;
							}
						}
						else {
							result = ComboCardType.Straight;
						}
					}
				}
			}

			// Pair is the fallback when nothing higher was allowed.
			if (result == ComboCardType.Unknown)
			{
				if (IsPair())
				{
					result = ComboCardType.Pair;
				}
			}

			return result;
		}

		private static int Compare(ComboCard comboCard, ICollection<byte> cards, ComboCardType comboType)
		{
			// Sorts a copy of the head cards in combo order so positions line up with the middle's
			// list; a positive result means the middle ranks higher.
			tempCardList.Clear();
			tempCardList.AddRange(cards);
			CardHelper.SortByCombo(tempCardList, comboType);
			return comboCard.CompareTo(tempCardList);
		}

		#region 下列方法仅在调用parse方法成功之后调用

		///<summary>是否是五条</summary>
		private static bool IsFiveOfKind() { return cardSet.GetCountByNumber(0x05) != 0x00; }
		///<summary>是否是同花顺</summary>
		private static bool IsStraightFlush() { return cardSet.HasStraightFlush(0x05); }
		///<summary>是否是四条</summary>
		private static bool IsQuads() { return cardSet.GetCountByNumber(0x04) != 0x00; }
		///<summary>是否葫芦</summary>
		private static bool IsFullHouse() { return cardSet.HasFullHouse(); }
		///<summary>是否同花</summary>
		private static bool IsFlush(int count) { return cardSet.GetCountByColor(count) != 0x00; }
		///<summary>是否顺子</summary>
		private static bool IsStraight(int count) { return cardSet.HasStraight(count); }
		///<summary>是否三条</summary>
		private static bool IsThree() { return cardSet.GetCountByNumber(0x03) != 0x00; }
		///<summary>是否两对</summary>
		private static bool IsTwoPair() { return cardSet.GetCountByNumber(0x02) >= 0x02; }
		///<summary>是否对</summary>
		private static bool IsPair() { return cardSet.GetCountByNumber(0x02) != 0x00; }
		#endregion
	}

}
