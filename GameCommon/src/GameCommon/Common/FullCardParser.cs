/*
 * Classifies a thirteen-card hand without jokers as one of the special whole-hand types. Parse
 * loads a shared CardSet and tries each type from strongest to weakest. The straight checks work
 * on copies of the count arrays held in two static caches, and TakeStraight removes one run from a
 * copy so the next run is sought among the remaining cards.
 */
using System;
using System.Collections.Generic;

namespace GameCommon.Common
{
	///<summary>
	///车牌点解析剩
	///</summary>
	public static class FullCardParser
	{
		///<summary>牌组</summary>
		private static CardSet cardSet = new CardSet();
		///<summary>临时数字数组</summary>
		private static byte[] numberCountCache = null;
		///<summary>临时数字数组</summary>
		private static byte[] numberCountCache1 = null;

		static FullCardParser()
		{
			// The caches match the number-count length, 15, so per-color and total counts can be
			// copied into them.
			numberCountCache = new byte[cardSet.NumberCounts.Length];
			numberCountCache1 = new byte[cardSet.NumberCounts.Length];
		}

		///<summary>解析车点类型</summary>
		public static FullCardType Parse(ICollection<byte> cards)
		{
			// Special hands need exactly 13 natural cards; any joker makes the hand Unknown.
			if ((cards.Count != 0x0d) || CardHelper.HasJoker(cards))
			{
				return FullCardType.Unknown;
			}

			cardSet.Reset();
			cardSet.Bring(cards);

			var result = FullCardType.Unknown;
			if (IsRoyalFlush())
			{
				result = FullCardType.RoyalFlush;
			}
			else if (IsRoyalStraight())
			{
				result = FullCardType.RoyalStraight;
			}
			else if (IsAllStraightFlush())
			{
				result = FullCardType.AllStraightFlush;
			}
			else if (IsAllQuads())
			{
				result = FullCardType.AllQuads;
			}
			else if (IsAllThree())
			{
				result = FullCardType.AllThree;
			}
			else if (IsAllPair())
			{
				result = FullCardType.AllPair;
			}
			else if (IsAllStraight())
			{
				result = FullCardType.AllStraight;
			}
			else if (IsAllFlush())
			{
				result = FullCardType.AllFlush;
			}

			return result;
		}

		#region 车牌类型判定
		///<summary>是否同花十三水</summary>
		private static bool IsRoyalFlush()
		{
			// True when one color has every number from 1 to 14 set; with the ace in both end
			// slots that means ace through king of one color.
			byte[][] cardCounts = cardSet.CardCounts;
			int colorCount = cardCounts.Length;
			for (int i = 0x00; i < colorCount; i++)
			{
				byte[] numberCounts = cardCounts[i];
				int numberCount = numberCounts.Length;
				bool isRoyalFlush = true;
				for (int j = 0x01; j < numberCount; j++)
				{
					if (numberCounts[j] == 0x00)
					{
						isRoyalFlush = false;
						break;
					}
				}
				if (!isRoyalFlush)
				{
					continue;
				}
				return true;
			}
			return false;
		}

		///<summary>是否一条龙</summary>
		private static bool IsRoyalStraight()
		{
			byte[] numberCounts = cardSet.NumberCounts;
			int numberCount = numberCounts.Length;
			// Same test over all colors: each number ace to king at least once, which for 13 cards
			// means once each.
			for (int i = 0x01; i < numberCount; i++)
			{
				if (numberCounts[i] == 0x00)
				{
					return false;
				}
			}
			return true;
		}

		///<summary>是否三同花顺</summary>
		private static bool IsAllStraightFlush()
		{
			int threeCount = 0x00;
			int fiveCount = 0x00;

			byte[][] cardCounts = cardSet.CardCounts;
			int colorCount = cardCounts.Length;
			for (int i = 0x00; i < colorCount; i++)
			{
				byte[] numberCounts = cardCounts[i];
				int numberCount = numberCounts.Length;
				// A suit's card count fixes its straights: fives, and a three when three cards are
				// left over. Each start of the first five is tried on fresh counts, and the rest must
				// hold the others. Exactly two fives and one three are needed overall.
				int fives = cardSet.ColorCounts[i] / 0x05;
				int threes = (cardSet.ColorCounts[i] % 0x05) / 0x03;
				for (int j = 0x01; j <= numberCount - 0x05; j++)
				{
					// Each try restores the suit's counts before taking a five-run that starts at
					// j or later; j then moves to that run's start so the next try begins one
					// higher.
					Array.Copy(numberCounts, numberCountCache, numberCount);
					if (fives > 0)
					{
						int straightEnd = TakeStraight(numberCountCache, j, 5);
						if (straightEnd == -1)
						{
							break;
						}
						j = straightEnd - 5 + 1;
					}
					// The rest of the suit must still hold a second five-run when two are needed
					// and a three-run when one is needed.
					bool isSplit = (fives < 2 || TakeStraight(numberCountCache, 0x01, 5) != -1)
						&& (threes == 0 || TakeStraight(numberCountCache, 0x01, 3) != -1);
					if (isSplit)
					{
						threeCount += threes;
						fiveCount += fives;
					}
					if (isSplit || fives == 0)
					{
						break;
					}
				}
			}
			// Exactly two five-runs and one three-run across all colors.
			return (threeCount == 0x01) && (fiveCount == 0x02);
		}

		///<summary>是否三套四条</summary>
		private static bool IsAllQuads()
		{
			// Three numbers held four times each; jokers were rejected, so no wildcards apply.
			return cardSet.GetCountByNumber(0x04) == 3;
		}


		///<summary>是否全三条</summary>
		private static bool IsAllThree()
		{
			// Four numbers held at least three times.
			return cardSet.GetCountByNumber(0x03) == 4;
		}

		///<summary>是否六对半</summary>
		private static bool IsAllPair()
		{
			// A quad counts both as a four and as a pair, so it stands for two pairs. Example: one
			// quad, four pairs and a single give 1 + 5 = 6.
			int fourCount = cardSet.GetCountByNumber(0x04);
			int twoCount = cardSet.GetCountByNumber(0x02);
			return ((twoCount + fourCount) == 6);
		}

		///<summary>是否三顺子</summary>
		private static bool IsAllStraight()
		{
			byte[] numberCounts = cardSet.NumberCounts;

			int numberCount = numberCounts.Length;
			// Tries each start for the first five-run over all colors; if none exists from i up,
			// no later start can give one, so the hand fails.
			for (int i = 0x01; i <= numberCount - 0x05; i++)
			{
				Array.Copy(numberCounts, numberCountCache, numberCount);
				int straightEnd = TakeStraight(numberCountCache, i, 5);
				if (straightEnd == -1)
				{
					return false;
				}
				i = straightEnd - 5 + 1;
				// For each first run, tries second five-runs on a fresh copy of what is left, then
				// needs a three-run anywhere in the remainder.
				for (int j = 0x01; j <= numberCount - 0x05; j++)
				{
					Array.Copy(numberCountCache, numberCountCache1, numberCount);
					int secondStraightEnd = TakeStraight(numberCountCache1, j, 0x05);
					if (secondStraightEnd == -1)
					{
						break;
					}
					j = secondStraightEnd - 0x05 + 0x01;
					if (TakeStraight(numberCountCache1, 0x01, 0x03) != -1)
					{
						return true;
					}
				}
			}

			return false;
		}

		///<summary>是否三同花</summary>
		private static bool IsAllFlush()
		{
			int threeCount = 0x00;
			int fiveCount = 0x00;

			//有两个五张，剩余为三张
			byte[] colorCounts = cardSet.ColorCounts;
			int colorCount = colorCounts.Length;
			for (int i = 0x00; i < colorCount; i++)
			{
				int curCardCount = colorCounts[i];
				// Per suit, counts whole fives and a leftover of three or four. Example: eight of
				// one suit and five of another give fiveCount 2 and threeCount 1.
				fiveCount += curCardCount / 0x05;
				threeCount += (curCardCount % 5) / 3;
			}

			return (threeCount == 0x01) && (fiveCount == 0x02);
		}

		///<summary>取顺子</summary>
		private static int TakeStraight(byte[] numberCounts, int start, int count)
		{
			int continuousCount = 0;
			int numberCount = numberCounts.Length;
			// Finds the lowest run of count consecutive non-zero numbers at or after start,
			// removes one card of each, and returns the run's top number, or -1. Example: counts
			// at 10 to 14 with count 5 return 14.
			for (int i = start; i < numberCount; i++)
			{
				if (numberCounts[i] == 0x00)
				{
					continuousCount = 0;
					continue;
				}
				continuousCount++;
				if (continuousCount != count)
				{
					continue;
				}
				//A与K可以是头也可以是尾，造成两种不一样的顺子
				while (--continuousCount >= 0)
				{
					int number = i - continuousCount;
					// Taking an ace lowers both its slots so it cannot be used again at the other
					// end.
					if ((number == 0x01) || (number == 0x0e))
					{
						numberCounts[0x01] -= 1;
						numberCounts[0x0e] -= 1;
					}
					else
					{
						numberCounts[number] -= 1;
					}
				}
				return i;
			}
			return -1;
		}
		#endregion
	}

}
