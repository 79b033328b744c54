/*
 * Exercises the card rules through table-driven cases: H turns each hex string into card bytes, a
 * parser, hint generator or CardSet works on them, and S often turns the result back into hex for
 * comparison. Five-card rows are typed by ComboCardParser.Parse, a three-card head is typed by
 * ParseHead against an already typed middle row, and thirteen-card hands are typed by
 * FullCardParser. Row ordering, joker faces, hint masks, card packing into longs and CardSet joker
 * counts each have their own test.
 */
using System.Collections.Generic;
using System.Linq;
using GameCommon.Common;
using Xunit;

namespace Tests.Common
{
    // Cards in hex: high nibble suit (0x40/0x80 black/red joker), low nibble rank (e = ace).
    public class CardRulesTests
    {
        /// <summary>
        /// Splits on single spaces and parses each token as base-16, so "0e 12" becomes 0x0e, the
        /// ace of suit 0, and 0x12, the 2 of suit 1; a doubled space would leave an empty token
        /// that ToByte rejects.
        /// </summary>
        static byte[] H(string s) => s.Split(' ').Select(x => System.Convert.ToByte(x, 16)).ToArray();
        /// <summary>
        /// Writes lowercase two-digit hex joined by single spaces, the same form H reads, so
        /// expected strings can be written directly.
        /// </summary>
        static string S(IEnumerable<byte> cards) => string.Join(" ", cards.Select(x => x.ToString("x2")));

        /// <summary>
        /// Rank is the low nibble, so 05 16 27 38 09 is 5 to 9 across four suits; 0e 12 23 34 05
        /// expects the ace to count low for a straight, and a 40 or 80 joker completes a straight
        /// flush or five of a kind.
        /// </summary>
        [Theory]
        [InlineData("02 12 05 19 2b", ComboCardType.Pair)]
        [InlineData("02 12 05 15 29", ComboCardType.TwoPair)]
        [InlineData("07 17 27 02 19", ComboCardType.Three)]
        [InlineData("05 16 27 38 09", ComboCardType.Straight)]
        [InlineData("0e 12 23 34 05", ComboCardType.Straight)]
        [InlineData("12 15 17 19 1c", ComboCardType.Flush)]
        [InlineData("0d 1d 2d 0e 1e", ComboCardType.FullHouse)]
        [InlineData("04 14 24 34 09", ComboCardType.Quads)]
        [InlineData("29 28 27 26 40", ComboCardType.StraightFlush)]
        [InlineData("08 18 28 38 80", ComboCardType.FiveOfKind)]
        [InlineData("02 15 27 39 0c", ComboCardType.Unknown)]
        public void Five_card_row_type(string cards, ComboCardType expected)
        {
            Assert.Equal(expected, ComboCardParser.Parse(H(cards)));
        }

        /// <summary>
        /// The same head can change type with the middle: 03 14 25 is a Straight against the suit-3
        /// straight flush middle but Unknown against a middle that is only a pair, while 03 13 25
        /// stays a Pair against that same middle.
        /// </summary>
        [Theory]
        [InlineData("07 17 27", "02 12 05 19 2b", ComboCardType.Three)]
        [InlineData("03 14 25", "39 38 37 36 35", ComboCardType.Straight)]
        [InlineData("03 14 25", "02 12 05 19 2b", ComboCardType.Unknown)]
        [InlineData("03 13 25", "02 12 05 19 2b", ComboCardType.Pair)]
        public void Head_row_type_depends_on_middle(string head, string middle, ComboCardType expected)
        {
            var mid = H(middle);
            Assert.Equal(expected, ComboCardParser.ParseHead(H(head), new ComboCard(mid, ComboCardParser.Parse(mid))));
        }

        /// <summary>
        /// The first case is every rank from 2 to ace in suit 0 and expects RoyalFlush; the second
        /// has the same ranks spread over the four suits and expects RoyalStraight.
        /// </summary>
        [Theory]
        [InlineData("02 03 04 05 06 07 08 09 0a 0b 0c 0d 0e", FullCardType.RoyalFlush)]
        [InlineData("02 13 24 35 06 17 28 39 0a 1b 2c 3d 0e", FullCardType.RoyalStraight)]
        [InlineData("02 03 04 05 06 12 13 14 15 16 22 23 24", FullCardType.AllStraightFlush)]
        [InlineData("02 12 22 32 03 13 23 33 04 14 24 34 05", FullCardType.AllQuads)]
        [InlineData("02 12 22 03 13 23 04 14 24 05 15 25 06", FullCardType.AllThree)]
        [InlineData("02 12 03 13 04 14 05 15 06 16 07 17 08", FullCardType.AllPair)]
        [InlineData("02 13 24 35 06 12 23 34 05 16 22 33 04", FullCardType.AllStraight)]
        [InlineData("02 04 06 08 0a 12 14 16 18 1a 23 29 2c", FullCardType.AllFlush)]
        [InlineData("02 14 26 38 0a 1c 2e 33 05 17 29 3b 12", FullCardType.Unknown)]
        // a run from 10 to the ace after another at 9 (GAPS slip 4)
        [InlineData("06 17 28 39 0a 1a 2b 3c 0d 1e 29 3a 0b", FullCardType.AllStraight)]
        // the three of a suit below its five, a five ending at the ace, a suit split other than the earliest run (slip 5)
        [InlineData("02 03 04 06 07 08 09 0a 15 16 17 18 19", FullCardType.AllStraightFlush)]
        [InlineData("2a 2b 2c 2d 2e 23 24 25 03 04 05 06 07", FullCardType.AllStraightFlush)]
        [InlineData("0c 0d 0e 02 03 04 05 06 12 13 14 15 16", FullCardType.AllStraightFlush)]
        public void Thirteen_card_special_hand(string cards, FullCardType expected)
        {
            Assert.Equal(expected, FullCardParser.Parse(H(cards)));
        }

        static readonly byte[] Middle = H("39 38 37 36 35");
        /// <summary>
        /// Five-card rows are typed by Parse, and three-card rows are typed as heads against the
        /// straight flush middle, under which the head test shows a three-card straight is
        /// accepted.
        /// </summary>
        static ComboCard Row(byte[] c) => new ComboCard(c, c.Length == 5 ? ComboCardParser.Parse(c)
            : ComboCardParser.ParseHead(c, new ComboCard(Middle, ComboCardType.StraightFlush)));

        /// <summary>
        /// Each pair is compared both ways, so CompareTo has to give opposite signs, and only the
        /// sign is checked. Example: the ace-low straight 0e 12 23 34 05 ranks below the 2-to-6
        /// straight, giving -1; 39 19 02 03 05 against 29 09 02 03 05 differ only in suit and
        /// expect the first to win.
        /// </summary>
        [Theory]
        [InlineData("05 16 27 38 09", "07 17 27 02 19", 1)]
        [InlineData("09 19 02 03 04", "08 18 0e 0d 0c", 1)]
        [InlineData("09 19 02 23 35", "19 40 02 23 35", 1)]
        [InlineData("39 19 02 03 05", "29 09 02 03 05", 1)]
        [InlineData("0e 12 23 34 05", "02 13 24 35 06", -1)]
        [InlineData("07 17 27", "0c 1d 2e", 1)]
        public void Rows_order(string a, string b, int sign)
        {
            Assert.Equal(sign, System.Math.Sign(Row(H(a)).CompareTo(Row(H(b)))));
            Assert.Equal(-sign, System.Math.Sign(Row(H(b)).CompareTo(Row(H(a)))));
        }

        /// <summary>
        /// In every case the expected byte is the joker's own byte plus the card it stands for: the
        /// 40 in 02 15 27 39 40 becomes 79, that is 40 plus 39, the 9 of suit 3 that completes
        /// 2-5-7-9; in 29 28 27 26 40 it becomes 6a, the 10 of suit 2.
        /// </summary>
        [Theory]
        [InlineData("02 15 27 39 40", "79")]
        [InlineData("07 17 02 09 40", "57")]
        [InlineData("12 15 17 19 40", "5e")]
        [InlineData("04 14 24 09 80", "94")]
        [InlineData("0d 1b 2a 39 40", "4c")]
        // the joker keeps the straight flush's suit (slip 1); ace-low straights take the 2 and 3 (slip 2)
        [InlineData("29 28 27 26 40", "6a")]
        [InlineData("0e 13 24 35 40", "72")]
        [InlineData("0e 14 25 80 40", "62 a3")]
        public void Joker_faces(string cards, string faces)
        {
            var c = H(cards);
            var row = new ComboCard(c, ComboCardParser.Parse(c));
            // Only the jokers are kept and then sorted, so a row with two jokers compares in a
            // fixed order, as with 62 a3.
            Assert.Equal(faces, S(row.CardList.Where(CardHelper.IsJoker).OrderBy(x => x)));
        }

        /// <summary>
        /// The shared hint hand holds the 2s of suits 0 and 1, a 5-to-9 run across suits, three
        /// cards of rank d, two of rank e and a single 0b.
        /// </summary>
        const string Hand = "02 12 05 16 27 38 09 1d 2d 3d 0e 1e 0b";

        /// <summary>
        /// Each mask is a long of packed cards. The three d cards give three pairs, one for each
        /// two of them, and every full house takes all three d cards with one of the two pairs. In
        /// the last case the joker 40 is placed where the missing 7 belongs.
        /// </summary>
        [Theory]
        [InlineData(Hand, "Pairs", "02 12|1d 2d|1d 3d|2d 3d|0e 1e")]
        [InlineData(Hand, "Straights", "05 16 27 38 09")]
        [InlineData(Hand, "FullHouses", "1d 2d 3d 02 12|1d 2d 3d 0e 1e")]
        [InlineData("05 16 38 09 40 22", "Straights", "05 16 40 38 09")]
        public void Hints_for_a_hand(string hand, string kind, string expected)
        {
            var cards = H(hand);
            List<long> masks = kind == "Pairs" ? ComboGenerator.GeneratePairs(cards)
                : kind == "Straights" ? ComboGenerator.GenerateStraights(cards) : ComboGenerator.GenerateFullHouses(cards);
            Assert.Equal(expected, string.Join("|", masks.Select(m => S(CardHelper.ExtractCardList(m)))));
        }

        [Fact]
        public void Card_packing()
        {
            // MakeCard(2, 1) gives 0x2e, so its first argument lands in the high nibble and 1 maps
            // to rank e; ExtractCardList reads bytes from the lowest up, and a count of 3 pads the
            // absent byte with 00.
            Assert.Equal(0x2e, CardHelper.MakeCard(2, 1));
            Assert.Equal("1b 2a 39", S(CardHelper.ExtractCardList(0x392a1bL)));
            Assert.Equal("1b 2a 00", S(CardHelper.ExtractCardList(0x2a1bL, 3)));
            var thirteen = H(Hand);
            // Thirteen cards need two longs: the first eight go into m1 one byte each from the low
            // end, the last five into m2, and the three-argument overload joins them back in
            // order.
            long m1 = 0, m2 = 0;
            for (int i = 0; i < 13; i++)
            {
                if (i < 8) m1 |= (long)thirteen[i] << (8 * i); else m2 |= (long)thirteen[i] << (8 * (i - 8));
            }
            Assert.Equal(Hand, S(CardHelper.ExtractCardList(m1, m2, 13)));
        }

        [Fact]
        public void Taking_an_absent_joker_keeps_the_count()
        {
            var set = new CardSet();
            set.Reset();
            // The test expects JokerCount to stay at 0 after the set is asked to take a joker.
            set.Take(new byte[] { CardHelper.BlackJoker });
            Assert.Equal(0, set.JokerCount);
        }

        [Fact]
        public void Jokers_fill_one_short_suit_or_rank_by_what_it_lacks()
        {
            var set = new CardSet();
            // Suit 0 holds three cards (02 05 09) and suit 1 four (12 15 1a 1b); rank 2 has two
            // cards (02 12) and rank 5 three (05 15 25).
            set.Bring(H("02 05 09 12 15 1a 1b 25 40 80"));
            // Both jokers go to the three of suit 0 (or the pair of 2s); none is left for suit 1 (or the 5s).
            Assert.Equal(1, set.GetCountByColor(5));
            Assert.Equal(1, set.GetCountByNumber(4));
        }
    }
}
