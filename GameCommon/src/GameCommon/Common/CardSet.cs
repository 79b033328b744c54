/*
 * Counts a hand of byte-encoded cards by color, by number, and by color and number, and tracks how
 * many jokers it holds. Bring adds cards and Take removes them; callers Reset before Bring to
 * start from zero, since Bring only adds. An ace is counted under both 1 and 14 so runs may use it
 * low or high. The query methods treat each joker as a wildcard that can fill a count or a gap.
 */
using System;
using System.Collections.Generic;

namespace GameCommon.Common
{
	///<summary>牌组</summary>
	public class CardSet
	{
		///<summary>最大颜色索引数（0开始）</summary>
		private const int maxColor = 0x04;
		///<summary>最大数字索引数（0开始）</summary>
		private const int maxNumber = 0x0f;
		///<summary>王码</summary>
		private const byte JokerNumber = 0x00;

		///<summary>颜色数量</summary>
		public byte[] ColorCounts
		{
			get { return colorCounts; }
		}

		///<summary>数量数组</summary>
		public byte[] NumberCounts
		{
			get { return numberCounts; }
		}

		///<summary>牌数量</summary>
		public byte[][] CardCounts
		{
			get { return cardCounts; }
		}

		///<summary>王数量</summary>
		public int JokerCount
		{ 
			// Jokers are counted in number slot 0, which the rank queries skip.
			get { return numberCounts[JokerNumber]; }
		}

		///<summary>王牌掩码</summary>
		public ushort JokerMask
		{
			get { return jokerMask; }
		}

		///<summary>王牌掩码</summary>
		private ushort jokerMask = 0;
		///<summary>颜色数量</summary>
		private byte[] colorCounts = null;
		///<summary>数字数量</summary>
		private byte[] numberCounts = null;
		///<summary>某颜色某数字牌数量</summary>
		private byte[][] cardCounts = null;

		///<summary>构造</summary>
		public CardSet()
		{
			// Arrays are 4 colors by 15 numbers: slot 0 for jokers, 1 and 14 for the ace, 2–13 for
			// the rest.
			cardCounts = new byte[maxColor][];
			for (int i = 0; i < maxColor; i++)
			{
				cardCounts[i] = new byte[maxNumber];
			}
			colorCounts = new byte[maxColor];
			numberCounts = new byte[maxNumber];
		}

		///<summary>重置</summary>
		public void Reset()
		{
			int colorCount = colorCounts.Length;
			int numberCount = numberCounts.Length;
			// jokerMask is not cleared here; Bring resets it instead.
			Array.Clear(colorCounts, 0, colorCount);
			Array.Clear(numberCounts, 0, numberCount);
			for (int i = 0; i < colorCount; i++)
			{
				Array.Clear(cardCounts[i], 0, numberCount);
			}
		}

		///<summary>放入牌</summary>
		public void Bring(ICollection<byte> cards)
		{
			jokerMask = 0;
			foreach (byte card in cards)
			{
				int colorIndex = (card >> 0x04) & 0x03;
				int numberIndex = card & 0x0f;
				// A joker counts once in slot 0; a bare joker stops there, while one with an
				// assigned card is also counted under that card's color and number.
				if (((card >> 0x04) & 0x0c) != 0)
				{
					if (jokerMask != 0)
					{
						jokerMask <<= 8;
					}
					jokerMask |= (ushort)(card & 0xc0);
					numberCounts[JokerNumber] += 1;
					if ((card & 0x0f) == JokerNumber)
					{
						continue;
					}
				}

				colorCounts[colorIndex] += 1;
				// An ace, given as 1 or 14, raises both slots so number lookups see it at 14 and
				// straight scans at either end.
				if ((numberIndex == 0x01) || (numberIndex == 0x0e))
				{
					numberCounts[0x01] += 1;
					numberCounts[0x0e] += 1;
					cardCounts[colorIndex][0x01] += 1;
					cardCounts[colorIndex][0x0e] += 1;
				}
				else
				{
					numberCounts[numberIndex] += 1;
					cardCounts[colorIndex][numberIndex] += 1;
				}
			}
		}

		///<summary>取出牌</summary>
		public void Take(ICollection<byte> cards)
		{
			foreach (byte card in cards)
			{
				int colorIndex = (card >> 0x04) & 0x03;
				int numberIndex = card & 0x0f;
				if (((card >> 0x04) & 0x0c) != 0) 
				{
					// Jokers beyond those counted are ignored, as are natural cards with no count
					// below, so removing absent cards leaves counts unchanged.
					if (numberCounts[JokerNumber] == 0)
					{
						continue;
					}
					numberCounts[JokerNumber] -= 1;
					// If the low byte holds this joker's flags the mask shifts down to the other
					// joker; otherwise only the low byte's flags are kept.
					if ((jokerMask & 0xc0) == (card & 0xc0))
					{
						jokerMask >>= 8;
					}
					else
					{
						jokerMask &= (ushort)(jokerMask & 0xc0);
					}
					if ((card & 0x0f) == JokerNumber)
					{
						continue;
					}
				}

				int curCount = cardCounts[colorIndex][numberIndex];
				if (curCount == 0)
				{
					continue;
				}

				colorCounts[colorIndex] -= 1;
				if ((numberIndex == 0x01) || (numberIndex == 0x0e))
				{
					numberCounts[0x01] -= 1;
					cardCounts[colorIndex][0x01] -= 1;
					numberCounts[0x0e] -= 1;
					cardCounts[colorIndex][0x0e] -= 1;
				}
				else
				{
					numberCounts[numberIndex] -= 1;
					cardCounts[colorIndex][numberIndex] = (byte)(curCount - 1);
				}
			}
		}

		///<summary>取指定数量的颜色数量</summary>
		public int GetCountByColor(int count)
		{
			// Counts colors reaching count cards, spending jokers on shortfalls in color order;
			// jokers spent on one color are gone for the next. Example: colors 3,1,0,0 with 2
			// jokers and count 5 gives 1.
			int joker =	numberCounts[JokerNumber];
			int result = 0;
			for (int i = 0; i < maxColor; i++)
			{
				int curCount = colorCounts[i];
				if (curCount >= count)
				{
					result++;
					continue;
				}
				if (curCount >= count - joker)
				{
					joker -= count - curCount;
					result++;
				}
			}
			return result;
		}

		///<summary>取指定数量的对应数目的数字的数量</summary>
		public int GetCountByNumber(int count)
		{
			int joker = numberCounts[JokerNumber];
			int result = 0;
			// Starts at 2 so an ace, stored at both 1 and 14, counts once. Jokers are spent from
			// low numbers up, and a number with no cards still counts when the remaining jokers
			// reach count.
			for (int i = 2; i < maxNumber; i++)
			{
				int curCount = numberCounts[i];
				if (curCount >= count)
				{
					result++;
					continue;
				}
				if (curCount >= count - joker)
				{
					joker -= count - curCount;
					result++;
				}
			}
			return result;
		}

		///<summary>是否有葫芦</summary>
		public bool HasFullHouse()
		{
			int joker = numberCounts[JokerNumber];
			int count2 = 0;
			int count3 = 0;
			for (int i = 2; i < maxNumber; i++)
			{
				byte curCount = numberCounts[i];
				// A number held four times counts as a triple; count2 holds numbers held exactly
				// twice.
				if (curCount >= 0x03)
				{
					count3++;
				}
				else if (curCount >= 0x02)
				{
					count2++;
				}
			}
			// Without a natural triple, one joker needs two pairs and two or more need one pair;
			// one triple needs a pair or a joker; two triples are enough.
			if (count3 == 0)
			{
				if ((count2 == 0) || (joker == 0))
				{
					return false;
				}
				if (joker == 1)
				{
					return count2 >= 2;
				}
				return count2 >= 1;
			}
			if (count3 == 1)
			{
				if ((count2 >= 1) || (joker > 0))
				{
					return true;
				}
				return false;
			}
			return true;
		}

		///<summary>是否有顺子</summary>
		public bool HasStraight(int count)
		{
			return HasStraight(numberCounts, count);
		}

		///<summary>是否有同花顺子</summary>
		public bool HasStraightFlush(int count)
		{
			// Each color's counts are scanned with the hand's total joker count, since a joker can
			// take any color.
			for (int color = 0; color < maxColor; color++)
			{
				byte[] numbers = cardCounts[color];
				if (HasStraight(numbers, count))
				{
					return true;
				}
			}
			return false;
		}

		///<summary>判定顺子</summary>
		public bool HasStraight(byte[] numbers, int count)
		{
			// Scans from 1 so an ace can start a low straight. Up to joker empty ranks may sit
			// inside a run, and gapCount is how many are used. When gaps exceed jokers, the
			// scan restarts at the first card after the first gap (tempStartIndex).
			int joker = numberCounts[JokerNumber];
			int gapCount = 0;
			int startIndex = -1;
			int tempStartIndex = 0;
			for (int i = 0x01; i < numbers.Length; i++)
			{
				int curCnt = numbers[i];
				if (curCnt == 0x00)
				{
					if (startIndex == -1)
					{
						continue;
					}
					else
					{
						++gapCount;
					} 
					if (tempStartIndex == 0)
					{
						tempStartIndex = -1;
					}
					if (gapCount > joker)
					{
						gapCount = 0;
						if (tempStartIndex != -1)
						{
							startIndex = tempStartIndex;
							i = tempStartIndex;
							tempStartIndex = 0;
						}
						else
						{
							startIndex = -1;
						}
					}
				}
				else
				{
					//记录起始索引
					if (startIndex == -1)
					{
						startIndex = i;
					}
					else if (tempStartIndex == -1)
					{
						tempStartIndex = i;
					}

					// 判定循环
					if ((i - startIndex + 1) >= (count - (joker - gapCount)))
					{
						// Unused jokers extend the run at its ends. Example: count 5, one joker,
						// cards 2,3,5,6: at 6 the run 2–6 is 5 long with the joker in 4, meeting 5
						// - (1 - 1).
						return true;
					}
				}
			}

			return false;
		}
	}
}
