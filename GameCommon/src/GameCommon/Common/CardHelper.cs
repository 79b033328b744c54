/*
 * Encodes each card as one byte: the low four bits hold the number, with the ace stored as 14,
 * bits 4–5 hold the color, and a set bit 6 or 7 marks a joker. A joker may also carry the number
 * and color it stands for; a bare joker has number 0. The helpers read these fields, unpack cards
 * from packed 64-bit values, compare cards, and sort a hand in combo order. SortByCombo loads the
 * shared TempSet before sorting with SortByComboCompare, which reads TempSet's counts. Several
 * methods reuse static buffers, so their calls must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GameCommon.Common;

namespace GameCommon.Common
{
	///<summary>
	///牌相关的辅助方法
	///</summary>
	public static class CardHelper
	{
		/// <summary>
		/// Keeps a reference to TempSet's number-count array, not a copy, so every Bring into
		/// TempSet is seen by SortByComboCompare; its length, 15, is the stride that ranks group
		/// size above number.
		/// </summary>
		static CardHelper()
		{
			cardsetNumbers = TempSet.NumberCounts;
			cardsetLength = cardsetNumbers.Length;
		}

		///<summary>牌组</summary>
		public static readonly CardSet TempSet = new CardSet();
		///<summary>王码</summary>
		public const byte JokerNumber = 0x00;
		///<summary>黑王颜色</summary>
		public const byte BlackJokerColor = 0x04;
		///<summary>红王颜色</summary>
		public const byte RedJokerColor = 0x08;
		///<summary>黑王</summary>
		public const byte BlackJoker = 0x40;
		///<summary>红王</summary>
		public const byte RedJoker = 0x80;
		static byte[] cardsetNumbers = null;
		static int cardsetLength = 0;
		/// <summary>
		/// Scratch list that DetermineJoker fills with the hand's jokers and then edits in place to
		/// hold their assigned cards.
		/// </summary>
		static List<byte> tempCards = new List<byte>();
		static Dictionary<byte, byte> numberCountDict = new Dictionary<byte, byte>();

		///<summary>取数字</summary>
		public static byte GetNumber(byte card)
		{
			return (byte)(card & 0x0f);
		}

		///<summary>取颜色</summary>
		public static byte GetColor(byte card)
		{
			// Masking with 0x03 drops the joker bits, so an assigned joker returns its assigned
			// color and a bare joker returns 0.
			return (byte)((card >> 0x04) & 0x03);
		}

		///<summary>检测是不是王</summary>
		public static bool IsJoker(byte card)
		{
			return (card >> 0x04) >= 0x04;
		}

		///<summary>是否有王</summary>
		public static bool HasJoker(IEnumerable<byte> cards)
		{
			foreach (byte card in cards)
			{
				if ((card >> 0x04) >= 0x04)
				{
					return true;
				}
			}
			return false;
		}

		///<summary>取所有王牌</summary>
		public static void GetJokers(IEnumerable<byte> cards, ICollection<byte> jokers)
		{
			jokers.Clear();
			foreach (byte card in cards)
			{
				if ((card >> 0x04) >= 0x04)
				{
					jokers.Add(card);
				}
			}
		}

		///<summary>根据颜色索已经数字索引生成牌</summary>
		public static byte MakeCard(byte colorIndex, byte numberIndex)
		{
			// An ace given as 1 is stored as 14 so it ranks above the king; e.g. MakeCard(2, 1)
			// gives 0x2E.
			numberIndex = (byte)(numberIndex == 0x01 ? 0x0e : numberIndex);
			return (byte)((colorIndex << 0x04) | numberIndex);
		}

		///<summary>根据颜色索已经数字索引生成牌</summary>
		public static byte MakeCard(int colorIndex, int numberIndex)
		{
			numberIndex = (byte)(numberIndex == 0x01 ? 0x0e : numberIndex);
			return (byte)((colorIndex << 0x04) | numberIndex);
		}

		///<summary>将8字节无符号牌类型数据展开为牌列表</summary>
		public static List<byte> ExtractCardList(long cardMask, int extractCount = 0)
		{
			// Cards are packed from the least significant byte up. With extractCount 0, reading
			// stops at the first zero byte, e.g. 0x2E1D0C gives 0x0C, 0x1D, 0x2E.
			List<byte> result = new List<byte>();
			if (extractCount == 0)
			{
				for (int i = 0; i < 8; i++)
				{
					byte curCard = (byte)(cardMask >> (i * 8) & 0xff);
					if (curCard == 0)
					{
						break;
					}
					result.Add(curCard);
				}
				return result;
			}

			// With a count, exactly that many bytes are taken, zeros included, up to the 8 a mask
			// holds; a negative count still yields one byte.
			for (int i = 0; i < 8; i++)
			{
				byte curCard = (byte)(cardMask >> (i * 8) & 0xff);
				result.Add(curCard);
				if (i >= extractCount - 1)
				{
					return result;
				}
			}
			return result;
		}

		///<summary>将两个8字节无符号牌类型数据展开为牌列表</summary>
		public static List<byte> ExtractCardList(long cardMask1, long cardMask2, int extractCount = 0)
		{
			List<byte> result = new List<byte>();
			// With extractCount 0, each mask is read up to its own first zero byte, so cards in
			// cardMask2 are kept even when cardMask1 is not full.
			if (extractCount == 0)
			{
				for (int i = 0; i < 8; i++)
				{
					byte curCard = (byte)(cardMask1 >> (i * 8) & 0xff);
					if (curCard == 0)
					{
						break;
					}
					result.Add(curCard);
				}
				for (int i = 0; i < 8; i++)
				{
					byte curCard = (byte)(cardMask2 >> (i * 8) & 0xff);
					if (curCard == 0)
					{
						break;
					}
					result.Add(curCard);
				}
				return result;
			}

			for (int i = 0; i < 8; i++)
			{
				byte curCard = (byte)(cardMask1 >> (i * 8) & 0xff);
				result.Add(curCard);
				if (i >= extractCount - 1)
				{
					return result;
				}
			}
			for (int i = 0; i < 8; i++)
			{
				byte curCard = (byte)(cardMask2 >> (i * 8) & 0xff);
				result.Add(curCard);
				// The running index continues at 8 here, e.g. extractCount 10 takes all 8 bytes of
				// cardMask1 and 2 of cardMask2; at most 16 bytes are returned.
				if (8 + i >= extractCount - 1)
				{
					return result;
				}
			}
			return result;
		}

		///<summary>将多个８字节无符号牌类型数据展开为牌列表</summary>
		public static List<byte> ExtractCardList(IEnumerable<long> cardMasks, int extractCount = 0)
		{
			List<byte> result = new List<byte>();
			IEnumerator<long> maskEnumer = cardMasks.GetEnumerator();
			if (extractCount == 0)
			{
				while (maskEnumer.MoveNext())
				{
					for (int i = 0; i < 8; i++)
					{
						byte curCard = (byte)(maskEnumer.Current >> (i * 8) & 0xff);
						if (curCard == 0)
						{
							break;
						}
						result.Add(curCard);
					}
				}
				return result;
			}

			int index = 0;
			while (maskEnumer.MoveNext())
			{
				for (int i = 0; i < 8; i++)
				{
					byte curCard = (byte)(maskEnumer.Current >> (i * 8) & 0xff);
					result.Add(curCard);
					if (++index >= extractCount)
					{
						return result;
					}
				}
			}
			return result;
		}

		///<summary>按组合牌中的顺序排序</summary>
		public static void SortByCombo(List<byte> cardList)
		{
			// Parsing first lets a straight get its low-ace order; lists that are not five cards
			// parse as Unknown and are only grouped.
			var comboType = ComboCardParser.Parse(cardList);
			SortByCombo(cardList, comboType);
		}

		///<summary>按组合牌中的顺序排序</summary>
		public static void SortByCombo(List<byte> cardList, ComboCardType comboType)
		{
			// TempSet must hold exactly this list's counts before sorting, because
			// SortByComboCompare reads them through cardsetNumbers.
			TempSet.Reset();
			TempSet.Bring(cardList);
			cardList.Sort(SortByComboCompare);
			if ((comboType == ComboCardType.Straight) || (comboType == ComboCardType.StraightFlush))
			{
				CorrectSmallestStraight(cardList);
			}
		}

		///<summary>比较牌大小</summary>
		public static int Compare(byte x, byte y)
		{
			byte xNumber = (byte)(x & 0x0f);
			byte yNumber = (byte)(y & 0x0f);
			int result = xNumber.CompareTo(yNumber);
			if (result != 0)
			{
				return result;
			}
			return ((x >> 0x04) & 0x03).CompareTo((y >> 0x04) & 0x03);
		}

		///<summary>从大到小比较牌大小</summary>
		public static int CompareByDesc(byte x, byte y)
		{
			byte xNumber = (byte)(x & 0x0f);
			byte yNumber = (byte)(y & 0x0f);
			int result = yNumber.CompareTo(xNumber);
			if (result != 0)
			{
				return result;
			}
			return ((y >> 0x04) & 0x03).CompareTo((x >> 0x04) & 0x03);
		}

		///<summary>比较花色</summary>
		public static int ColorCompare(byte x, byte y)
		{
			return ((x >> 0x04) & 0x03).CompareTo((y >> 0x04) & 0x03);
		}

		///<summary>比较数字</summary>
		public static int NumberCompare(byte x, byte y)
		{
			byte xNumber = (byte)(x & 0x0f);
			byte yNumber = (byte)(y & 0x0f);
			return xNumber.CompareTo(yNumber);
		}

		///<summary>按组合牌中的顺序比较牌大小</summary>
		public static int SortByComboCompare(byte x, byte y)
		{
			byte xNumber = (byte)(x & 0x0f);
			byte yNumber = (byte)(y & 0x0f);
			// Larger groups come first, then higher numbers. Example: with a pair of 5s and a
			// single king, a 5 gets offset 5 + 1*15 = 20 and the king 13, so the 5s lead.
			int xCount = cardsetNumbers[xNumber];
			int yCount = cardsetNumbers[yNumber];
			int xOffset = xNumber + ((xCount - 1) * cardsetLength);
			int yOffset = yNumber + ((yCount - 1) * cardsetLength);
			int result = yOffset.CompareTo(xOffset);
			if (result != 0)
			{
				return result;
			}
			return ((y >> 0x04) & 0x03).CompareTo((x >> 0x04) & 0x03);
		}

		///<summary>确定王牌</summary>
		public static void DetermineJoker(List<byte> cards, ComboCardType type)
		{
			// Jokers are copied to tempCards and removed from cards, so each case below sees only
			// natural cards; jokers return with a number and color ORed in.
			GetJokers(cards, tempCards);
			int count = tempCards.Count;
			if (count == 0) 
			{
				return;
			}

			foreach (byte joker in tempCards)
			{
				cards.Remove(joker);
			}

			switch (type)
			{
				case ComboCardType.Pair:
					// With a pair, the joker copies the highest-numbered card.
					byte maxCardByCount1 = GetMaxCardByCount(cards, 1);
					byte bareJoker = tempCards[0];
					byte jokerCard = (byte)(bareJoker | maxCardByCount1);
					cards.Add(jokerCard);
					return;
				case ComboCardType.Three:
					// One joker joins the highest pair; with more, every joker copies the highest
					// card.
					if (count == 1)
					{
						byte pairMaxCard = GetMaxCardByCount(cards, 2);
						foreach (byte joker in tempCards)
						{
							cards.Add((byte)(joker | pairMaxCard));
						}
					}
					else
					{
						byte highestMaxCard = GetMaxCardByCount(cards, 1);
						foreach (byte joker in tempCards)
						{
							cards.Add((byte)(joker | highestMaxCard));
						}
					}
					return;
				case ComboCardType.Straight:
				case ComboCardType.StraightFlush:
					// Natural cards are sorted high to low, a low ace last, so neighbouring ranks
					// can be diffed; every joker takes the first card's color.
					SortByCombo(cards, type);
					byte jokerColor = (byte)((cards[0] >> 0x04) & 0x03);
					int cardCount = cards.Count;
					int jokerIndex = 0;
					// Gaps between neighbouring ranks are filled from the top down. Example:
					// K,J,10,9 plus one joker gives a gap of 13-11-1=1, so the joker becomes Q.
					// An ace after another card is the low ace SortByCombo moved last, so it counts as 1.
					for (int i = 0; i < cardCount - 1; i++)
					{
						byte curCard = cards[i];
						int gapCount = ((curCard & 0x0f) - ((cards[i + 1] & 0x0f) == 0x0e ? 0x01 : (cards[i + 1] & 0x0f)) - 1);
						if (gapCount == 0)
						{
							continue;
						}
						for (int j = 0; j < gapCount; j++)
						{
							byte joker = (byte)((jokerColor << 0x04) | ((curCard & 0x0f) - 1 - j));
							tempCards[jokerIndex] |= joker;
							++jokerIndex;
						}
						if (jokerIndex == tempCards.Count)
						{
							break;
						}
					}

					// Leftover jokers extend the run upward, stopping at ace (14), then downward.
					// Example: A,K,Q,J plus one joker: rangeEnd is min(15,14)+1 = 15, so the joker
					// becomes 10.
					int leftJokerCount = tempCards.Count - jokerIndex;
					if (leftJokerCount != 0)
					{
						byte topNumber = (byte)(cards[0] & 0x0f);
						int rangeEnd = Math.Min(topNumber + leftJokerCount, 14) + 1;
						for (int i = topNumber + 1; i < rangeEnd; i++)
						{
							byte joker = (byte)((jokerColor << 0x04) | i);
							tempCards[jokerIndex] |= joker;
							++jokerIndex;
						}
						leftJokerCount = tempCards.Count - jokerIndex;
						byte bottomNumber = (byte)(cards[cardCount - 1] & 0x0f);
						for (int i = bottomNumber - leftJokerCount; i < bottomNumber; i++)
						{
							byte joker = (byte)((jokerColor << 0x04) | i);
							tempCards[jokerIndex] |= joker;
							++jokerIndex;
						}
					}
					// The assigned jokers are appended after the natural cards, so callers sort
					// again, as the ComboCard constructor does.
					cards.AddRange(tempCards);
					return;
				case ComboCardType.Flush:
					// Jokers take the first natural card's color and fill the highest numbers
					// missing in it, ace first. Example: color 1 holding 2,5,9,K plus one joker
					// gives 0x1E.
					byte noJokerColor = (byte)((cards[0] >> 0x04) & 0x03);
					for (int i = 0xe; i >= 0; --i)
					{
						byte checkCard = (byte)((noJokerColor << 0x04) | i);
						if (cards.Contains(checkCard))
						{
							continue;
						}
						byte leftJoker = tempCards[0];
						cards.Add((byte)(leftJoker | checkCard));
						tempCards.Remove(leftJoker);
						if (tempCards.Count == 0)
						{
							break;
						}
					}
					return;
				case ComboCardType.FullHouse:
					// Jokers join the highest number held at least twice.
					byte maxCardByCount = GetMaxCardByCount(cards, 2);
					foreach (byte card in tempCards)
					{
						cards.Add((byte)(card | maxCardByCount));
					}
					return;
				case ComboCardType.Quads:
					// As for a full house, jokers join the highest number held at least twice.
					byte maxCardByCount2 = GetMaxCardByCount(cards, 2);
					foreach (byte joker in tempCards)
					{
						cards.Add((byte)(joker | maxCardByCount2));
					}
					return;
				case ComboCardType.FiveOfKind:
					// Jokers copy the whole first natural card, color included; with no natural
					// card they keep number 0.
					byte number = cards.Count > 0 ? cards[0] : (byte)0;
					foreach (byte card in tempCards)
					{
						cards.Add((byte)(card | number));
					}
					return;
				default:
					cards.AddRange(tempCards);
					return;
			}
		}

		///<summary>将A开头且含10以下牌的顺子修正为A在末尾</summary>
		private static void CorrectSmallestStraight(IList<byte> cardList)
		{
			// An ace leads after a combo sort; if any natural card is below 10 the straight is the
			// low one, so the ace moves to the end: A,5,4,3,2 becomes 5,4,3,2,A.
			byte firstCard = cardList[0];
			if ((firstCard & 0x0f) != 0x0e)
			{
				return;
			}
			foreach (byte card in cardList)
			{
				if (IsJoker(card))
				{
					continue;
				}
				if ((card & 0x0f) >= 0x0a)
				{
					continue;
				}
				cardList.RemoveAt(0);
				cardList.Add(firstCard);
				break;
			}
		}

		///<summary>根据牌的个数取对应的最大牌</summary>
		private static byte GetMaxCardByCount(ICollection<byte> cards, int count)
		{
			// Returns the highest-numbered card whose number reaches count occurrences, namely the
			// occurrence that reaches it, or 0 when none does. Example: 7,7,9,9,K with count 2
			// returns the second 9.
			numberCountDict.Clear();
			byte matchCard = 0x00;
			foreach (byte card in cards)
			{
				byte number = (byte)(card & 0x0f);
				byte sameCount = 0x00;
				if(!numberCountDict.TryGetValue(number, out sameCount))
				{
					numberCountDict.Add(number, (byte)0);
				}
				++sameCount;
				if (sameCount == count)
				{
					if ((card & 0x0f) > (matchCard & 0x0f))
					{
						matchCard = card;
					}
				}
				numberCountDict[number] = sameCount;
			}
			return matchCard;
		}
	}
}
