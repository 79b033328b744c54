/*
 * Plays rooms end to end with two or three scripted clients: seating, dealing the thirteen cards
 * and arranging them into three rows, scoring, dismissal votes and chat. Create, Join and Game set
 * up a room. Hand reads the dealt cards from the screen dump, Split searches them for an
 * arrangement that passes a given check, and Place taps that arrangement in. Tests recompute what
 * the screen should show with the shared card classes, such as which hints are enabled and the
 * per-row scores, and compare. Sound is checked by polling the client log with WaitLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading;
using GameCommon.Common;
using Xunit;

namespace Tests.Jobs
{
    [Collection("NetManager")]
    public class RoomJobTests
    {
        /// <summary>
        /// Only the Default message-box layer is used here. Rows names the row buttons in the order
        /// head, middle, tail, which matches the mask and row indexes 0 to 2.
        /// </summary>
        const string Room = "Launcher/UIRoot/RoomPanel/", Put = Room + "PutCard/", Box = "Launcher/UIRoot/MessageBoxPanel/Default/Box/";
        static readonly string[] Rows = { "Head", "Middle", "Tail" };

        // Signs in and creates a room from the lobby (10 rounds, the fewest offered); returns its number.
        static string Create(Client client, string name, int players, params string[] rules)
        {
            // A null name skips sign-in, for a client that is already in the lobby.
            if (name != null) GameSession.SignIn(client, name);
            client.Type("click Launcher/UIRoot/MainPanel/CreateRoom", "click Launcher/UIRoot/MainPanel/CreateRoomPopup/Players" + players);
            client.WaitFor("CreateRoomPanel/Create");
            // The rule clicks and Create go out in one Type call, so every rule is set before the
            // room is created.
            client.Type(rules.Select(r => "click Launcher/UIRoot/CreateRoomPanel/Rules/" + r).Append("click Launcher/UIRoot/CreateRoomPanel/Create").ToArray());
            // Returns the digits after the 房号： prefix of the room label.
            return Regex.Match(client.WaitFor(Room + "Info/Room: \"房号："), "房号：(\\d+)").Groups[1].Value;
        }

        /// <summary>
        /// Signs in, keys the number, accepts the AA prompt, and returns once the player's own name
        /// shows in the bottom seat.
        /// </summary>
        static void Join(Client client, string name, string number)
        {
            GameSession.SignIn(client, name);
            client.Type("click Launcher/UIRoot/MainPanel/EnterRoom");
            client.WaitFor("EnterRoomPanel/Keys/0");
            client.Type(number.Select(d => "click Launcher/UIRoot/EnterRoomPanel/Keys/" + d).ToArray());
            client.WaitFor(Box + "Message: \"当前房间为AA制收费，是否进入？\"");
            client.Type("click " + Box + "Right/Enter");
            client.WaitFor(Room + "Bottom/Name: \"" + name + "\"");
        }

        // alice creates a room for two, bob joins: the first round is dealt.
        static Client[] Game(GameSession session, params string[] rules)
        {
            var p = new[] { session.NewClient("alice"), session.NewClient("bob") };
            // alice's new room number goes straight into bob's join.
            Join(p[1], "bob", Create(p[0], "alice", 2, rules));
            return p;
        }

        static void WaitLog(Client client, string pattern)
        {
            // Polls for up to 50 × 200 ms = 10 s; if the pattern never shows up, Assert.Matches
            // then fails against the whole log.
            for (int i = 0; i < 50 && !Regex.IsMatch(client.Log, pattern); i++) Thread.Sleep(200);
            Assert.Matches(pattern, client.Log);
        }

        /// <summary>
        /// Builds the face name used in Card_ images: color + 1, then the number as two digits. For
        /// example, color 2 and number 7 give "307".
        /// </summary>
        static string Name(byte card) => (CardHelper.GetColor(card) + 1) + CardHelper.GetNumber(card).ToString("00");

        // The dealt hand by slot, as `show` prints the faces (Hand/N/Face: image Card_xyy).
        static byte[] Hand(Client client, out string screen)
        {
            // A zero marks a slot that has not been read yet, and slot N on the screen goes to
            // index N - 1.
            var hand = new byte[13];
            do
            {
                // Rereads the screen until no slot is still zero.
                screen = client.WaitFor(Put + "Hand/13/Face");
                // A face Card_xyy gives color x - 1 and number yy, the reverse of Name.
                foreach (Match m in Regex.Matches(screen, @"PutCard/Hand/(\d+)/Face: image Card_(\d)(\d\d)"))
                    hand[int.Parse(m.Groups[1].Value) - 1] = CardHelper.MakeCard(m.Groups[2].Value[0] - '1', int.Parse(m.Groups[3].Value));
            } while (Array.IndexOf(hand, (byte)0) >= 0);
            return hand;
        }

        // Rows head, middle, tail (bit masks of slots) of an arrangement that `ok` accepts, with their combos.
        static (int[] masks, ComboCard[] rows) Split(byte[] hand, Func<ComboCard[], bool> ok)
        {
            // Lists the cards of the slots whose bits are set in mask, lowest slot first.
            Func<int, List<byte>> cards = mask => Enumerable.Range(0, 13).Where(i => (mask >> i & 1) != 0).Select(i => hand[i]).ToList();
            // Tries every 13-bit set as the tail (8192 = 2^13, and 8191 has all 13 slots set), but
            // the inner loop only runs when the tail has exactly five cards.
            for (int t = 0; t < 8192; t++)
            {
                int rest = 8191 & ~t;
                // Walks every nonempty subset of the eight remaining slots with m = (m - 1) & rest
                // and keeps the five-card ones as the middle; the three slots left over form the
                // head. For example, a tail of slots 1 to 5 (t = 31) leaves rest = 8160, which is
                // slots 6 to 13.
                for (int m = rest; m > 0 && BitOperations.PopCount((uint)t) == 5; m = (m - 1) & rest)
                {
                    if (BitOperations.PopCount((uint)m) != 5) continue;
                    List<byte> h = cards(rest & ~m), mc = cards(m), tc = cards(t);
                    // The middle is parsed first because ParseHead takes it as its second
                    // argument.
                    var mid = new ComboCard(mc, ComboCardParser.Parse(mc));
                    var rows = new[] { new ComboCard(h, ComboCardParser.ParseHead(h, mid)), mid, new ComboCard(tc, ComboCardParser.Parse(tc)) };
                    // Returns the first accepted arrangement in this search order; if none is
                    // accepted, the search ends in the exception.
                    if (ok(rows)) return (new[] { rest & ~m, m, t }, rows);
                }
            }
            throw new InvalidOperationException("no arrangement");
        }

        /// <summary>
        /// Accepts rows where the head is not above the middle and the middle is not above the
        /// tail, using ComboCard's &gt; comparison.
        /// </summary>
        static bool Valid(ComboCard[] r) => !(r[0] > r[1]) && !(r[1] > r[2]);

        // Taps the tail's cards and the tail, then the middle's and the middle: the head fills itself.
        static void Place(Client client, int[] masks)
        {
            // Tail (row 2) goes first, then middle (row 1). Each slot is clicked by its 1-based
            // number before the row button.
            foreach (int row in new[] { 2, 1 })
                client.Type(Enumerable.Range(0, 13).Where(i => (masks[row] >> i & 1) != 0).Select(i => "click " + Put + "Hand/" + (i + 1)).Append("click " + Put + Rows[row]).ToArray());
        }

        static void CloseBox(Client client, string message)
        {
            // The message has no closing quote, so it only needs to match the start of the shown
            // text.
            client.WaitFor(Box + "Message: \"" + message);
            client.Type("click " + Box + "Right/Enter");
            // Finished once the room's Exit shows again and the message is gone.
            client.WaitGone(Room + "Exit", message);
        }

        [Fact]
        public void SeatsShowTheRoomAndPlayersJoiningGoingOfflineComingBackAndLeaving()
        {
            using (var session = new GameSession())
            {
                Client alice = session.NewClient("alice"), bob = session.NewClient("bob");
                // A three-seat room with the Special rule, which alice's Info panel must show
                // along with 0 of 10 rounds and her owner mark.
                string number = Create(alice, "alice", 3, "Special");
                alice.WaitFor(Room + "Info/Round: \"局数：0/10局\"", Room + "Info/Special: \"Special hands\"", Room + "Bottom/Name: \"alice\"", Room + "Bottom/Owner");
                Join(bob, "bob", number);
                // Seats are relative to the viewer: bob sees alice, the owner, on his left, while
                // alice sees bob on her right.
                bob.WaitFor(Room + "Info/Room: \"房号：" + number, Room + "Left/Name: \"alice\"", Room + "Left/Owner");
                alice.WaitFor(Room + "Right/Name: \"bob\"");
                alice.Type("click " + Room + "Right/Head");
                // The head popup shows the other player's name, id and IP.
                alice.WaitFor(Room + "Popup/Name: \"bob\"", Room + "Popup/Id: \"100002\"", Room + "Popup/Ip: \"127.0.0.1\"");
                alice.Type("click " + Room + "Popup/Close");
                Assert.True(bob.Quit());
                // Quitting bob's client leaves his seat marked Offline for alice.
                alice.WaitFor(Room + "Right/Offline: \"Offline\"");
                bob = session.NewClient("bob");
                // bob is already registered, so the new client logs in through the form instead of
                // SignIn.
                bob.WaitFor(GameSession.LoginForm + "BuiltIn/Login");
                bob.Type("type " + GameSession.LoginForm + "Account bob", "type " + GameSession.LoginForm + "Password pw", "click " + GameSession.LoginForm + "BuiltIn/Login");
                // Logging in takes bob straight back to his seat, and alice's Offline mark goes
                // away.
                bob.WaitFor(Room + "Left/Name: \"alice\"", Room + "Bottom/Name: \"bob\"");
                alice.WaitGone(Room + "Right/Name: \"bob\"", "Right/Offline");
                bob.Type("click " + Room + "Exit");
                // Outside a game, Exit only asks for confirmation before leaving.
                bob.WaitFor(Box + "Message: \"是否确定退出房间？\"");
                bob.Type("click " + Box + "Right/Enter");
                bob.WaitGone("MainPanel/CreateRoom", Room);
                // alice keeps her bottom seat while bob's name leaves the right seat.
                alice.WaitGone(Room + "Bottom/Name", "Right/Name: \"bob\"");
                // The empty seat's head no longer opens the popup of the player who left.
                alice.Type("click " + Room + "Right/Head");
                alice.WaitGone(Room + "Right/Head", "Popup/Name");
                // Sounds: the music stops in the room and plays again in the lobby.
                WaitLog(bob, @"play Music[\s\S]*stop Music[\s\S]*play Music");
            }
        }

        [Fact]
        public void ARoundDealsThirteenCardsHintsAndRowsArrangeThemABadHeadIsRefusedAndTheOtherSeesTheConfirm()
        {
            using (var session = new GameSession())
            {
                var p = Game(session, "Special");
                string screen;
                var hand = Hand(p[1], out screen);
                // The 13 slots must hold 13 different cards.
                Assert.Equal(13, hand.Distinct().Count());
                var hints = new Dictionary<string, Func<List<byte>, int>> {
                    ["Pair"] = h => ComboGenerator.GeneratePairs(h).Count, ["TwoPair"] = h => ComboGenerator.GenerateTwoPairs(h).Count,
                    ["Three"] = h => ComboGenerator.GenerateThrees(h).Count, ["Straight"] = h => ComboGenerator.GenerateStraights(h).Count,
                    ["Flush"] = h => ComboGenerator.GenerateFlushes(h).Count, ["FullHouse"] = h => ComboGenerator.GenerateFullHouses(h).Count,
                    ["Quads"] = h => ComboGenerator.GenerateQuads(h).Count, ["StraightFlush"] = h => ComboGenerator.GenerateStraightFlushes(h).Count,
                    ["FiveOfKind"] = h => ComboGenerator.GenerateFiveOfKind(h).Count,
                    ["Special"] = h => FullCardParser.Parse(h) == FullCardType.Unknown ? 0 : 1 };
                // Each hint button must be enabled exactly when its generator finds at least one
                // such combo in the hand; Special is enabled when the whole hand parses as a
                // special type. The '.*' does not cross dump lines, so "disabled" must be on the
                // button's own line.
                foreach (var hint in hints)
                    Assert.Equal(hint.Value(hand.ToList()) > 0, !Regex.IsMatch(screen, "Hints/" + hint.Key + ":.*disabled"));
                p[1].Type("click " + Put + "Hints/Pair", "click " + Put + "Head");
                // The Pair hint followed by Head fills the head with two cards. Only their
                // two-digit numbers are kept, and the two must be equal.
                var head = Regex.Matches(p[1].WaitFor(Put + "Head/2/Face"), @"Head/\d/Face: image Card_\d(\d\d)").Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(2, head.Count);
                Assert.Equal(head[0], head[1]);
                p[1].Type("click " + Put + "Head/Clear");
                // Clear empties the head again.
                p[1].WaitGone(Put + "Tail: \"Tail\"", "Head/1/Face");
                // Places a head that beats its middle, which Confirm must refuse with the
                // row-order message.
                Place(p[1], Split(hand, r => r[0] > r[1]).masks);
                p[1].Type("click " + Put + "Buttons/Confirm");
                p[1].WaitFor(Box + "Message: \"头道必须小于中道，中道必须小于尾道！\"");
                // Cancel closes the refusal, and Reset takes back the placed cards before the
                // valid arrangement goes in.
                p[1].Type("click " + Box + "Right/Cancel", "click " + Put + "Buttons/Reset");
                Place(p[1], Split(hand, Valid).masks);
                p[1].Type("click " + Put + "Buttons/Confirm");
                p[1].WaitFor(Room + "Bottom/Done: \"Done\"");
                // alice sees bob's Done in the top seat, along with her own cards at the bottom.
                p[0].WaitFor(Room + "Top/Done: \"Done\"", Room + "Bottom/Cards");
                // alice's log must show thirteen consecutive plays of clip 4.
                WaitLog(p[0], @"(\[Audio\] play 4\s+){13}");
            }
        }

        [Fact]
        public void TwoRoundsShowEachSeatsRowsTypesAndScoresThenTheSummaryAndReadyDealsTheNext()
        {
            using (var session = new GameSession())
            {
                var p = Game(session);
                // total is alice's running score, and bob's shown total must be its negative.
                int total = 0;
                for (int round = 1; round <= 2; round++)
                {
                    // Reads each player's hand and takes the first valid arrangement Split finds
                    // for it.
                    var split = p.Select(c => { string s; var h = Hand(c, out s); return (hand: h, split: Split(h, Valid)); }).ToArray();
                    for (int i = 0; i < 2; i++) { Place(p[i], split[i].split.masks); p[i].Type("click " + Put + "Buttons/Confirm"); }
                    // Adds up the sign of alice's row against bob's for each of the three rows, so
                    // the result lies between -3 and 3. For example, alice winning head and tail
                    // but losing the middle gives 1 - 1 + 1 = 1.
                    int score = Enumerable.Range(0, 3).Sum(r => Math.Sign(split[0].split.rows[r].CompareTo(split[1].split.rows[r])));
                    total += score;
                    var screen = p[0].WaitFor(Room + "Summary/Body/Round: \"" + round + "\"", Room + "Summary/Body/1/Score: \"" + score + "\"",
                        Room + "Summary/Body/2/Score: \"" + -score + "\"", Room + "Bottom/Score: \"" + total + "\"", Room + "Top/Score: \"" + -total + "\"");
                    for (int r = 0; r < 3; r++)
                    {
                        var bob = split[1];
                        // bob sits at the top for alice. Each of his rows must show its combo type
                        // image and the same cards, compared as sorted face names.
                        Assert.Contains(Room + "Top/Result/" + Rows[r] + "/Type: image Room_Combo_" + bob.split.rows[r].Type, screen);
                        var shown = Regex.Matches(screen, "Top/Result/" + Rows[r] + @"/\d/Face: image Card_(\d+)").Select(m => m.Groups[1].Value);
                        // Distinct drops faces that appear more than once in the dump before the
                        // comparison.
                        Assert.Equal(Enumerable.Range(0, 13).Where(i => (bob.split.masks[r] >> i & 1) != 0).Select(i => Name(bob.hand[i])).OrderBy(n => n), shown.Distinct().OrderBy(n => n));
                    }
                    // The compare's call; a row-for-row sweep is a grand slam: the shot and, with two players, the all-grand-slam show.
                    WaitLog(p[0], "play 18");
                    if (Math.Abs(score) == 3) WaitLog(p[0], @"play 19[\s\S]*play 20");
                    // The second round stops at its summary, so Ready is only tested between
                    // rounds one and two.
                    if (round == 2) break;
                    p[0].Type("click " + Room + "Summary/Ready");
                    // bob must see alice's Ready before he readies too, after which round 2
                    // begins.
                    p[1].WaitFor(Room + "Top/Ready: \"Ready\"");
                    p[1].Type("click " + Room + "Summary/Ready");
                    p[0].WaitFor(Room + "Info/Round: \"局数：2/10局\"");
                }
            }
        }

        // Exit in the middle of a game asks for a dismissal; the other player is asked to vote.
        static void Ask(Client asker, Client other, string nick)
        {
            asker.Type("click " + Room + "Exit");
            // During a game, Exit asks for a dismissal instead of a plain leave.
            asker.WaitFor(Box + "Message: \"您在申请协商退出，如果超过半数玩家同意，游戏将结束。\"");
            asker.Type("click " + Box + "Right/Enter");
            // The other player's vote panel names the asker, records the asker's own agreement,
            // waits for the others, and shows a timer starting with 4:5.
            other.WaitFor(Room + "Dismiss/Message: \"玩家【" + nick + "】 申请解散房间", "[" + nick + "] 同意了请求.", "等待选择.", Room + "Dismiss/Timer: \"4:5");
        }

        [Fact]
        public void ExitDuringTheGameAsksADismissalARefusalPlaysOnAndAnAgreementEndsItWithTheReport()
        {
            using (var session = new GameSession())
            {
                var p = Game(session);
                Ask(p[0], p[1], "alice");
                // bob's rejection leaves no majority, so both players get the play-on message.
                p[1].Type("click " + Room + "Dismiss/Reject");
                CloseBox(p[0], "未超过半数玩家同意退出，游戏继续！");
                CloseBox(p[1], "未超过半数玩家同意退出，游戏继续！");
                Ask(p[1], p[0], "bob");
                // alice's agreement dismisses the room for both clients.
                p[0].Type("click " + Room + "Dismiss/Agree");
                foreach (var c in p)
                {
                    c.WaitFor(Box + "Message: \"游戏房间被解散了！\"");
                    c.Type("click " + Box + "Right/Enter");
                }
                var screen = p[0].WaitFor(Room + "Report/Room: \"房间号: ", Room + "Report/1/Name: \"alice\"", Room + "Report/1/Score: \"0\"", Room + "Report/2/Id: \"ID: 100002\"");
                Assert.DoesNotContain("Report/Renew", screen);
                p[0].Type("click " + Room + "Report/Exit");
                p[0].WaitGone("MainPanel/CreateRoom", Room);
            }
        }

        [Fact]
        public void AQuickPhraseAndATypedMessageShowBesideTheSendersSeatTheTypedOneInBothChatLogsUntilTheNextRoom()
        {
            using (var session = new GameSession())
            {
                // A room for three: the game does not start, so bob may leave it.
                Client alice = session.NewClient("alice"), bob = session.NewClient("bob");
                Join(bob, "bob", Create(alice, "alice", 3));
                alice.Type("click " + Room + "Chat");
                // Quick phrase 3 shows as a bubble and text beside alice's seat, which is bob's
                // left, and plays clip 23.
                alice.WaitFor("ChatPanel/Quick/3");
                alice.Type("click Launcher/UIRoot/ChatPanel/Quick/3");
                bob.WaitFor(Room + "Left/Bubble: image Room_Bubble", Room + "Left/Word: \"你拿铁丝上网呢吧？网速这么慢！\"");
                WaitLog(bob, "play 23");
                // The typed message goes through the chat input and Send, and both clients show it
                // at alice's seat.
                alice.Type("click " + Room + "Chat", "type Launcher/UIRoot/ChatPanel/Input hello bob", "click Launcher/UIRoot/ChatPanel/Send");
                bob.WaitFor(Room + "Left/Word: \"hello bob\"");
                alice.WaitFor(Room + "Bottom/Word: \"hello bob\"");
                // The log holds the typed message alone, with the sender's nick.
                foreach (var c in new[] { alice, bob })
                {
                    c.Type("click " + Room + "Chat");
                    c.WaitFor("ChatPanel/Log/Text: \"alice 说: hello bob\\n\"");
                }
                // bob leaves this room before creating a new one with his existing sign-in.
                bob.Type("click Launcher/UIRoot/ChatPanel/Close", "click " + Room + "Exit");
                bob.WaitFor(Box + "Message: \"是否确定退出房间？\"");
                bob.Type("click " + Box + "Right/Enter");
                bob.WaitGone("MainPanel/CreateRoom", Room);
                Create(bob, null, 2);
                bob.Type("click " + Room + "Chat");
                // In bob's new room the chat panel opens with quick phrases but no log text
                // carried over from the old room.
                bob.WaitGone("ChatPanel/Quick/3", "ChatPanel/Log/Text");
            }
        }

        [Fact]
        public void VoiceAndInviteGoToTheSdkWhichTheBuiltInAdapterDoesNotHandle()
        {
            using (var session = new GameSession())
            {
                // A client started with "dev" logs in through the SDK button, so alice is
                // registered by another client first.
                var dev = session.NewClient("dev", "dev");
                GameSession.SignIn(session.NewClient("reg"), "alice");
                dev.WaitFor(GameSession.LoginForm + "SDK/Login");
                dev.Type("type " + GameSession.LoginForm + "Account alice", "type " + GameSession.LoginForm + "Password pw", "click " + GameSession.LoginForm + "SDK/Login");
                dev.WaitFor("MainPanel/Player/Nick: \"alice\"");
                Create(dev, null, 2);
                // Voice and the friends invite go to the SDK, and the invite comes back with the
                // missing-app failure box.
                dev.Type("click " + Room + "Voice", "click " + Room + "Invite/Friends");
                CloseBox(dev, "邀请失败，你没有安装微信！");
                // After that box the room is still shown with its Voice button.
                dev.WaitFor(Room + "Info/Room", Room + "Voice");
            }
        }
    }
}
