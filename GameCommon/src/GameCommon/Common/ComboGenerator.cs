/*
 * Enumerates the ways a hand of card bytes can form groups of one number, two groups of distinct
 * numbers, a group of three plus a pair, five consecutive numbers, five cards of one colour, or
 * five consecutive cards of one colour, with jokers filling gaps. Each public method resets the
 * shared cardSet, loads the hand and reads its count tables and joker mask. It then drives a
 * recursive collector that writes card or joker bytes into a long and appends each completed mask
 * to a new list. The collectors read cardSet directly, so they give correct results only after
 * Reset and Bring in the same call.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameCommon.Common
{
    /// <summary>
    /// Each result is a long packing up to 8 card bytes, one per byte from the low end; wildcards
    /// are packed jokers taken from JokerMask one byte at a time. Uses one static CardSet, so calls
    /// are not thread-safe or reentrant.
    /// </summary>
    public static class ComboGenerator
    {
        #region public
        /// <summary>
        /// Returns one mask per way of choosing two cards of one number at bytes 0-1, branching
        /// over colours, copies, and card-plus-joker choices; a hand that forms none gives an empty
        /// list.
        /// </summary>
        public static List<long> GeneratePairs(ICollection<byte> cardList)
        {
            // Reset then Bring on the shared cardSet; every public method repeats this pair first,
            // because the collectors read cardSet's tables instead of taking the hand as an
            // argument.
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            // Index 1 is skipped; only indices 2 and up are grouped here.
            for(int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                // Early filter: with jokers, a number needs only the cards the jokers cannot
                // supply, e.g. 1 joker means 1 real card is enough for a pair.
                if (numberCounts[numberIndex] < 2 - jokerCount)
                    continue;
                // cardMask is passed by value, so each starting number begins from an empty mask
                // and changes made during recursion never come back here.
                var cardMask = 0L;
                // Arguments after jokerMask are group length 2, one group, start at this number,
                // group 0, colour 0 and slot 0. A group always opens with a real card, because
                // CollectNumbers places jokers only after one, so jokers alone never form a pair
                // even when the filter above lets every number through.
                CollectNumbers(resultList, cardMask, jokerMask, 2, 1, numberIndex, 0, 0, 0);
            }
            return resultList;
        }

        public static List<long> GenerateTwoPairs(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                // Only the first pair's number is filtered; a later number with no cards simply
                // yields nothing inside CollectNumbers.
                if (numberCounts[numberIndex] < 2 - jokerCount)
                    continue;
                var cardMask = 0L;
                // Length 2, count 2: a pair at this number followed by pairs at higher numbers, so
                // each two-pair comes out once with its lower pair first.
                CollectNumbers(resultList, cardMask, jokerMask, 2, 2, numberIndex, 0, 0, 0);
            }
            return resultList;
        }

        public static List<long> GenerateThrees(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                if (numberCounts[numberIndex] < 3 - jokerCount)
                    continue;
                var cardMask = 0L;
                // Length 3 fills bytes 0-2; e.g. two real cards of one number and one joker give
                // card, card, joker.
                CollectNumbers(resultList, cardMask, jokerMask, 3, 1, numberIndex, 0, 0, 0);
            }
            return resultList;
        }

        public static List<long> GenerateStraights(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            // Starts 1 through 10, so a straight covers indices 1-5 up to 10-14.
            for (int number = 1; number < 11; ++number)
            {
                var cardMask = 0L;
                // No joker-count filter is needed here: CollectStraights adds a mask only after
                // placing five bytes, so a window it cannot fill adds nothing.
                CollectStraights(resultList, cardMask, jokerMask, number, number);
            }
            return resultList;
        }

        public static List<long> GenerateFlushes(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var colorCounts = cardSet.ColorCounts;
            var colorCount = colorCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int colorIndex = 0; colorIndex < colorCount; ++colorIndex)
            {
                // Example: with 2 jokers a colour needs 3 real cards; with no jokers it needs 5.
                if (colorCounts[colorIndex] < 5 - jokerCount)
                    continue;
                var cardMask = 0L;
                // Walks from index 14 downward, taking five cards of the colour in descending
                // order.
                CollectFlushes(resultList, cardMask, jokerMask, colorIndex, 14, 0, false);
            }
            return resultList;
        }

        public static List<long> GenerateFullHouses(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                // Only the three is filtered here; whether a pair exists is settled inside
                // CollectFullHousePairs, which adds nothing when it cannot finish one.
                if (numberCounts[numberIndex] < 3 - jokerCount)
                    continue;
                var cardMask = 0L;
                CollectFullHouses(resultList, cardMask, jokerMask, numberIndex, 0, 0, 0);
            }
            return resultList;
        }

        public static List<long> GenerateQuads(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                if (numberCounts[numberIndex] < 4 - jokerCount)
                    continue;
                var cardMask = 0L;
                CollectNumbers(resultList, cardMask, jokerMask, 4, 1, numberIndex, 0, 0, 0);
            }
            return resultList;
        }

        public static List<long> GenerateStraightFlushes(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var cardCounts = cardSet.CardCounts;
            var colorCounts = cardSet.ColorCounts;
            var colorCount = cardCounts.Length;
            var numberCount = cardSet.NumberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            // Loops over CardCounts.Length colours, and ColorCounts is indexed with the same
            // colour index.
            for (int colorIndex = 0; colorIndex < colorCount; ++colorIndex)
            {
                if (colorCounts[colorIndex] < 5 - jokerCount)
                    continue;
                // Windows start at 1 through 10, so for begin 10 slot i reads cardCounts up to
                // index 14.
                for (int begin = 1; begin < 11; ++begin)
                {
                    var cardMask = 0L;
                    // jMask is copied for each window so every window starts with all jokers
                    // available; jokers are consumed lowest byte first.
                    int jMask = jokerMask;
                    // A slot with no card of this colour takes the next joker byte; once jokers
                    // run out the whole window is dropped.
                    for (int i = begin; i < begin + 5; ++i)
                    {
                        var count = cardCounts[colorIndex][i];
                        if (count == 0)
                        {
                            if (jMask == 0)
                            {
                                // Clearing the mask makes the nonzero check below discard this
                                // window.
                                cardMask = 0L;
                                break;
                            }
                            var joker = (byte)(jMask & 0xFF);
                            jMask >>= 8;
                            // Slot i - begin holds the card, e.g. begin 3 and i 5 puts it in byte
                            // 2, bits 16-23.
                            cardMask |= (((long)joker) << ((i - begin) * 8));
                        }
                        else
                        {
                            // Only one card per slot is made even when count exceeds 1, so each
                            // colour and start yields at most one mask, unlike CollectStraights,
                            // which branches over colours.
                            var card = CardHelper.MakeCard(colorIndex, i);
                            cardMask |= (((long)card) << ((i - begin) * 8));
                        }
                    }
                    if (cardMask != 0)
                        resultList.Add(cardMask);
                }
            }
            return resultList;
        }


        public static List<long> GenerateFiveOfKind(ICollection<byte> cardList)
        {
            cardSet.Reset();
            cardSet.Bring(cardList);
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var jokerCount = cardSet.JokerCount;
            var jokerMask = cardSet.JokerMask;
            var resultList = new List<long>();
            for (int numberIndex = 2; numberIndex < numberCount; ++numberIndex)
            {
                if (numberCounts[numberIndex] < 5 - jokerCount)
                    continue;
                var cardMask = 0L;
                // Length 5 uses bytes 0-4, with any jokers in the slots after the real cards.
                CollectNumbers(resultList, cardMask, jokerMask, 5, 1, numberIndex, 0, 0, 0);
            }
            return resultList;
        }
        #endregion

        #region private
        #region collect function
        /// <summary>
        /// Recursively builds requireNumberCount groups of requireNumberLength cards with distinct,
        /// increasing numbers. Group g, slot s sits at byte g * requireNumberLength + s; slots are
        /// cleared before being set because masks are reused while backtracking.
        /// </summary>
        private static void CollectNumbers(List<long> resultList, long cardMask, int jokerMask, int requireNumberLength, int requireNumberCount,
            int currentNumberIndex, int currentNumberCount, int currentColorIndex, int currentNumberLength)
        {
            var numberCounts = cardSet.NumberCounts;
            var cardCounts = cardSet.CardCounts;
            var colorCount = cardCounts.Length;
            var numberCount = numberCounts.Length;
            // Colours start at currentColorIndex, so within one group the colours only increase
            // and each set of cards comes out in a single order.
            for (int colorIndex = currentColorIndex; colorIndex < colorCount; ++colorIndex)
            {
                var count = cardCounts[colorIndex][currentNumberIndex];
                if (count == 0)
                    continue;
                var card = CardHelper.MakeCard(colorIndex, currentNumberIndex);
                // Iteration i writes another copy at slot currentNumberLength + i while earlier
                // copies stay in the lower slots, so after iteration i the group holds i + 1
                // copies of this card.
                for (int i = 0; i < count; ++i)
                {
                    // Example: pairs, second group (count 1), slot 1 gives shift 2 * 8 * 1 + 1 * 8
                    // = 24.
                    var shift = requireNumberLength * 8 * currentNumberCount + (currentNumberLength + i) * 8;
                    cardMask &= ~(0xFFL << shift);
                    cardMask |= (((long)card) << shift);

                    //current number is enough
                    if (currentNumberLength + i + 1 == requireNumberLength)
                    {
                        // The group is full: either it was the last group and the mask is
                        // complete, or the next group is started on a strictly higher number.
                        if (currentNumberCount + 1 == requireNumberCount)
                        {
                            resultList.Add(cardMask);
                        }
                        else
                        {
                            //number traverse
                            for (int nextNumberIndex = currentNumberIndex + 1; nextNumberIndex < numberCount; ++nextNumberIndex)
                            {
                                //collect numbers
                                CollectNumbers(resultList, cardMask, jokerMask, requireNumberLength, requireNumberCount, nextNumberIndex, currentNumberCount + 1, 0, 0);
                            }
                        }
                        // A group is full, so later copies of this card are not taken.
                        break;
                    }

                    //go reject joker
                    CollectNumbers(resultList, cardMask, jokerMask, requireNumberLength, requireNumberCount, currentNumberIndex, currentNumberCount, colorIndex + 1, currentNumberLength + i + 1);
                    //this number is enough ?
                    var jokerCount = jokerMask > 0xFF ? 2 : 1;
                    // The call just above has already tried finishing the group from later colours
                    // without a joker. jokerCount reads 2 when jokerMask has any byte above the
                    // lowest, else 1, and joker filling is skipped when that many cannot finish
                    // the group, e.g. quads with 1 real card and 2 jokers: 1 + 2 < 4.
                    var filledLength = currentNumberLength + i + 1;
                    if (filledLength + jokerCount < requireNumberLength)
                        continue;
                    //has enough joker ?
                    for (int jm = jokerMask; jm != 0;)
                    {
                        // Each pass appends the lowest remaining joker byte at the next slot and
                        // shifts it out of jm, so a joker is never used twice and deeper calls see
                        // only the jokers left.
                        var joker = (byte)(jm & 0xFF);
                        jm >>= 8;
                        shift = requireNumberLength * 8 * currentNumberCount + filledLength * 8;
                        cardMask &= ~(0xFFL << shift);
                        cardMask |= (((long)joker) << shift);

                        //current number is enough
                        if (filledLength + 1 == requireNumberLength)
                        {
                            if (currentNumberCount + 1 == requireNumberCount)
                            {
                                resultList.Add(cardMask);
                            }
                            else
                            {
                                // The next group gets jm, the jokers not spent on this group.
                                for (int nextNumberIndex = currentNumberIndex + 1; nextNumberIndex < numberCount; ++nextNumberIndex)
                                {
                                    //collect numbers
                                    CollectNumbers(resultList, cardMask, jm, requireNumberLength, requireNumberCount, nextNumberIndex, currentNumberCount + 1, 0, 0);
                                }
                            }
                            // Leaves the joker loop once the group is full, so no joker is written
                            // past the group's length.
                            break;
                        }
                        //go reject card
                        CollectNumbers(resultList, cardMask, jm, requireNumberLength, requireNumberCount, currentNumberIndex, currentNumberCount, colorIndex + 1, filledLength + 1);

                        // After later colours were tried for this slot, the next pass adds another
                        // joker one slot higher, e.g. slots 1 then 2 for a three built from one
                        // real card.
                        filledLength++;
                    }
                }
            }
        }
        /// <summary>
        /// Puts one card per number from beginNumberIndex up, trying every colour; byte k is the
        /// card for begin + k.
        /// </summary>
        private static void CollectStraights(List<long> resultList, long cardMask, int jokerMask, int beginNumberIndex, int currentNumberIndex)
        {
            var numberCounts = cardSet.NumberCounts;
            var cardCounts = cardSet.CardCounts;
            var colorCount = cardCounts.Length;
            // Each colour holding this number starts its own branch, so two colours at one number
            // give two straights; extra copies of the same card are not branched on.
            for(int colorIndex = 0; colorIndex < colorCount; ++colorIndex)
            {
                var count = cardCounts[colorIndex][currentNumberIndex];
                if (count == 0)
                    continue;
                var card = CardHelper.MakeCard(colorIndex, currentNumberIndex);
                // Byte k holds number begin + k; e.g. begin 3 at number 5 shifts by 16.
                var shift = 8 * (currentNumberIndex - beginNumberIndex);
                cardMask &= ~(0xFFL << shift);
                cardMask |= (((long)card) << shift);
                // Number begin + 4 is the fifth slot and completes the window.
                if (currentNumberIndex + 1 - beginNumberIndex == 5)
                {
                    resultList.Add(cardMask);
                }
                else
                {
                    CollectStraights(resultList, cardMask, jokerMask, beginNumberIndex, currentNumberIndex + 1);
                }
            }
            // A joker stands in only for a number with no real card of any colour.
            if (jokerMask != 0 && numberCounts[currentNumberIndex] == 0)
            {
                var joker = (byte)(jokerMask & 0xFF);
                // The joker used here is shifted out, so deeper numbers draw only from the
                // remaining jokers.
                jokerMask >>= 8;
                var shift = 8 * (currentNumberIndex - beginNumberIndex);
                cardMask &= ~(0xFFL << shift);
                cardMask |= (((long)joker) << shift);
                if (currentNumberIndex + 1 - beginNumberIndex == 5)
                {
                    resultList.Add(cardMask);
                }
                else
                {
                    CollectStraights(resultList, cardMask, jokerMask, beginNumberIndex, currentNumberIndex + 1);
                }
            }
        }

        /// <summary>
        /// Bytes 0-2 hold the three; CollectFullHousePairs adds the pair at bytes 3-4.
        /// </summary>
        private static void CollectFullHouses(List<long> resultList, long cardMask, int jokerMask, int currentNumberIndex, int currentNumberCount,
            int currentColorIndex, int currentNumberLength)
        {
            var cardCounts = cardSet.CardCounts;
            var colorCount = cardCounts.Length;
            var numberCount = cardSet.NumberCounts.Length;
            // Walks colours and copies the same way CollectNumbers does, fixed to one group of
            // three at bytes 0-2 with no group offset.
            for (int colorIndex = currentColorIndex; colorIndex < colorCount; ++colorIndex)
            {
                var count = cardCounts[colorIndex][currentNumberIndex];
                if (count == 0)
                    continue;
                var card = CardHelper.MakeCard(colorIndex, currentNumberIndex);
                for (int i = 0; i < count; ++i)
                {
                    var shift = (currentNumberLength + i) * 8;
                    cardMask &= ~(0xFFL << shift);
                    cardMask |= (((long)card) << shift);

                    //current number is enough
                    if (currentNumberLength + i + 1 == 3)
                    {
                        //collect pairs
                        for (int pairNumberIndex = 2; pairNumberIndex < numberCount; ++pairNumberIndex)
                        {
                            // Indices 1 and 14 are skipped against each other as well as the same
                            // number, so one rank cannot form both parts.
                            if (pairNumberIndex == currentNumberIndex || (pairNumberIndex == 14 && currentNumberIndex == 1)
                                || (pairNumberIndex == 1 && currentNumberIndex == 14))
                                continue;
                            // Every other number from index 2 up is tried as the pair, with the
                            // full joker mask, because no joker went into this three.
                            CollectFullHousePairs(resultList, cardMask, jokerMask, pairNumberIndex, currentNumberCount + 1, 0, 0);
                        }
                    }
                    else
                    {
                        //go reject joker
                        CollectFullHouses(resultList, cardMask, jokerMask, currentNumberIndex, currentNumberCount, colorIndex + 1, currentNumberLength + i + 1);
                        //this number is enough ?
                        var jokerCount = jokerMask > 0xFF ? 2 : 1;
                        // Example: 1 real card and one joker give 1 + 1 < 3, so jokers are not
                        // tried; with two joker bytes 1 + 2 = 3 and the loop below fills slots 1
                        // and 2.
                        var filledLength = currentNumberLength + i + 1;
                        if (filledLength + jokerCount < 3)
                            continue;
                        //has enough joker ?
                        for (int jm = jokerMask; jm != 0;)
                        {
                            var joker = (byte)(jm & 0xFF);
                            jm >>= 8;
                            shift = filledLength * 8;
                            cardMask &= ~(0xFFL << shift);
                            cardMask |= (((long)joker) << shift);

                            //current number is enough
                            if (filledLength + 1 == 3)
                            {
                                //collect pairs
                                for (int pairNumberIndex = 2; pairNumberIndex < numberCount; ++pairNumberIndex)
                                {
                                    if (pairNumberIndex == currentNumberIndex || (pairNumberIndex == 14 && currentNumberIndex == 1)
                                        || (pairNumberIndex == 1 && currentNumberIndex == 14))
                                        continue;
                                    // The pair receives jm, only the jokers the three did not use.
                                    CollectFullHousePairs(resultList, cardMask, jm, pairNumberIndex, currentNumberCount + 1, 0, 0);
                                }
                            }
                            else
                            {
                                //go reject card
                                CollectFullHouses(resultList, cardMask, jm, currentNumberIndex, currentNumberCount, colorIndex + 1, filledLength + 1);
                            }

                            // The next joker goes one slot higher, after later colours were tried
                            // for the current slot.
                            filledLength++;
                        }
                    }
                }
            }
        }

        private static void CollectFullHousePairs(List<long> resultList, long cardMask, int jokerMask, int currentNumberIndex, int currentNumberCount,
            int currentColorIndex, int currentNumberLength)
        {
            var cardCounts = cardSet.CardCounts;
            var colorCount = cardCounts.Length;
            var numberCount = cardSet.NumberCounts.Length;
            // A pair always starts with a real card at byte 3; jokers alone never form the pair.
            for (int colorIndex = currentColorIndex; colorIndex < colorCount; ++colorIndex)
            {
                var count = cardCounts[colorIndex][currentNumberIndex];
                if (count == 0)
                    continue;
                var card = CardHelper.MakeCard(colorIndex, currentNumberIndex);
                for (int i = 0; i < count; ++i)
                {
                    // 24 bits moves past the three bytes of the three.
                    var shift = 24 + (currentNumberLength + i) * 8;
                    cardMask &= ~(0xFFL << shift);
                    cardMask |= (((long)card) << shift);

                    //current number is enough
                    if (currentNumberLength + i + 1 == 2)
                    {
                        // Two real cards fill bytes 3-4 and the mask is complete.
                        resultList.Add(cardMask);
                    }
                    else
                    {
                        // Tries a second real card from a later colour first; the joker branch
                        // below is a separate result.
                        CollectFullHousePairs(resultList, cardMask, jokerMask, currentNumberIndex, currentNumberCount, colorIndex + 1, currentNumberLength + i + 1);
                        // Only the first real card can be paired with a joker, giving one card
                        // plus the lowest joker byte.
                        if (jokerMask > 0 && i == 0)
                        {
                            var filledLength = currentNumberLength + i + 1;
                            var joker = (byte)(jokerMask & 0xFF);
                            shift = 24 + (filledLength) * 8;
                            cardMask &= ~(0xFFL << shift);
                            cardMask |= (((long)joker) << shift);
                            // Here the pair is one real card plus a joker at byte 4; only the
                            // lowest joker byte is ever used, so extra jokers never give a
                            // different pair.
                            resultList.Add(cardMask);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// hasGap tracks whether a number has been skipped; a joker is placed only at
        /// currentNumberIndex while no gap has occurred on this path.
        /// </summary>
        private static void CollectFlushes(List<long> resultList, long cardMask, int jokerMask, int currentColorIndex, int currentNumberIndex, int currentNumberLength, bool hasGap)
        {
            var cardCounts = cardSet.CardCounts;
            var numberCounts = cardSet.NumberCounts;
            var numberCount = numberCounts.Length;
            var currentHasGap = hasGap;
            // Walks numbers downward to index 2; each real card of the colour becomes the next
            // byte and recursion continues strictly below it, so bytes run from highest to lowest
            // number.
            for (int numberIndex = currentNumberIndex; numberIndex > 1; --numberIndex)
            {
                var count = cardCounts[currentColorIndex][numberIndex];
                if (count == 0)
                {
                    // A skipped number marks the path as gapped for every card picked after it,
                    // which turns off the joker branch in deeper calls.
                    currentHasGap = true;
                    continue;
                }
                var card = CardHelper.MakeCard(currentColorIndex, numberIndex);
                var shift = currentNumberLength * 8;
                cardMask &= ~(0xFFL << shift);
                cardMask |= (((long)card) << shift);

                // The fifth byte completes the flush.
                if (currentNumberLength + 1 == 5)
                {
                    resultList.Add(cardMask);
                }
                else if(currentNumberIndex > 1)
                {
                    CollectFlushes(resultList, cardMask, jokerMask, currentColorIndex, numberIndex - 1, currentNumberLength + 1, currentHasGap);
                }
            }

            //no gap , we can fill joker at any flush number
            if (jokerMask != 0 && !hasGap && cardCounts[currentColorIndex][currentNumberIndex] == 0)
            {
                // The joker stands in for currentNumberIndex itself, which must have no card of
                // this colour, and only while no number above it was skipped on this path;
                // jokerMask is shifted so deeper calls see only the rest.
                var joker = (byte)(jokerMask & 0xFF);
                jokerMask >>= 8;
                var shift = currentNumberLength * 8;
                cardMask &= ~(0xFFL << shift);
                cardMask |= (((long)joker) << shift);

                if (currentNumberLength + 1 == 5)
                {
                    resultList.Add(cardMask);
                }
                else if (currentNumberIndex > 1)
                {
                    // hasGap stays false here, so the next number down may also take a joker if it
                    // has no card of this colour.
                    CollectFlushes(resultList, cardMask, jokerMask, currentColorIndex, currentNumberIndex - 1, currentNumberLength + 1, hasGap);
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared by all public methods and read by every collector; each public call overwrites
        /// its contents with Reset and Bring.
        /// </summary>
        private static CardSet cardSet = new CardSet();
        #endregion

    }
}
