// Stand-in game server for local runs and tests (not the real server): a room, its seats, rounds and dismissal vote.
using System;
using System.Collections.Generic;
using Google.Protobuf;
using GameCommon.Common;
using GameProtocol.Protocols;
using Account = GameServerStub.StandInServer.Account;
using Result = GameProtocol.Protocols.ConfirmRoundResponse.Types.Result;

namespace GameServerStub
{
    /// <summary>
    /// Seat index = SeatId. Rows are scored with GameCommon's ComboCard order, +1/-1 per row and
    /// pair of players; a special hand takes 3 from a plain one, two special hands compare as FullCard.
    /// </summary>
    internal sealed class Room
    {
        private static readonly long VoteTime = TimeSpan.FromMinutes(5).Ticks;

        public readonly int Id, ModeMask, RoundCount;
        public readonly Account[] Players;
        public long OwnerId;
        private readonly bool special, joker, moreColor;
        private readonly StandInServer server;
        private readonly byte[][] hands, rows;
        private readonly FullCardType[] specials;
        private readonly bool[] ready;
        private readonly int[] totals;
        private int index = -1;
        private bool dealing;
        private EndRoundMessage lastEnd;
        private Dictionary<long, DismissRoomState> votes;
        private long voter, voteEnd;

        public bool IsFull { get { return Array.IndexOf(Players, null) < 0; } }

        /// <summary>Mode mask as the client's RoomData reads it; null for fewer than 2 seats or no rounds.</summary>
        public static Room Create(StandInServer server, int mask)
        {
            if ((mask & 0xf) < 2 || ((mask >> 4) & 0xf) == 0) return null;
            return new Room(server, mask);
        }

        private Room(StandInServer server, int mask, int id = 0)
        {
            this.server = server;
            Id = id != 0 ? id : server.NewRoomId();
            ModeMask = mask;
            int seats = mask & 0xf;
            RoundCount = ((mask >> 4) & 0xf) * 10;
            special = ((mask >> 9) & 1) == 1;
            moreColor = ((mask >> 12) & 1) == 1;
            joker = ((mask >> 11) & 1) == 1 && (mask & 0x1600) == 0; // off with special, head-ex or five colours, as RoomData
            Players = new Account[seats];
            hands = new byte[seats][];
            rows = new byte[seats][];
            specials = new FullCardType[seats];
            ready = new bool[seats];
            totals = new int[seats];
        }

        public void Broadcast(IMessage message, Account except = null)
        {
            foreach (var player in Players)
                if (player != null && player != except) StandInServer.Send(player, message);
        }

        public void SendStates()
        {
            var message = new RoomPlayerStateMessage();
            foreach (var player in Players)
                if (player != null) message.PlayerStates[player.Id] = player.Linker != null;
            Broadcast(message);
        }

        private RoomPlayerInfo Info(int seat)
        {
            var p = Players[seat];
            return new RoomPlayerInfo { PlayerId = p.Id, Nick = p.Nick, Icon = p.Icon, Male = true, Ip = p.Ip, SeatId = seat, Owner = p.Id == OwnerId };
        }

        public void Enter(Account account)
        {
            int seat = Array.IndexOf(Players, account);
            bool back = seat >= 0;
            if (!back)
            {
                seat = Array.IndexOf(Players, null);
                Players[seat] = account;
                account.Room = this;
            }
            var response = new EnterRoomResponse { Result = QueryRoomResult.Succeed, RoomId = Id, ModeMask = ModeMask };
            for (int i = 0; i < Players.Length; i++)
            {
                if (Players[i] == null) continue;
                response.Players.Add(Info(i));
                response.States[Players[i].Id] = Players[i].Linker != null;
            }
            StandInServer.Send(account, response);
            if (back)
            {
                SendStates();
                if (dealing) StandInServer.Send(account, Begin(seat));
                else if (lastEnd != null) StandInServer.Send(account, lastEnd);
                if (votes != null) StandInServer.Send(account, VoteMessage());
                return;
            }
            Broadcast(new JoinRoomResponse { Player = Info(seat) }, account);
            StandInServer.Log("room {0}: {1} sits at {2}", Id, account.Name, seat);
            if (IsFull && index < 0) Deal();
        }

        public void Leave(Account account)
        {
            if (index >= 0)
            {
                if (votes == null) StartVote(account);
                else Vote(account, true);
                return;
            }
            if (account.Id == OwnerId)
            {
                foreach (var player in Players)
                    if (player != null) StandInServer.Send(player, new LeaveRoomResponse { Result = player == account ? LeaveRoomResponse.Types.Result.Left : LeaveRoomResponse.Types.Result.Dismissed, PlayerId = account.Id });
                server.CloseRoom(this, null);
                return;
            }
            Broadcast(new LeaveRoomResponse { Result = LeaveRoomResponse.Types.Result.Left, PlayerId = account.Id });
            Players[Array.IndexOf(Players, account)] = null;
            account.Room = null;
        }

        #region rounds
        private static PlayerCardData Pack(byte[] cards)
        {
            var data = new PlayerCardData();
            for (int i = 0; i < cards.Length; i++)
            {
                if (i < 8) data.Mask1 |= (long)cards[i] << (i * 8);
                else data.Mask2 |= (long)cards[i] << ((i - 8) * 8);
            }
            return data;
        }

        private void Deal()
        {
            index++;
            dealing = true;
            var deck = new List<byte>();
            int suits = Math.Max(moreColor ? 5 : 4, Players.Length);
            for (int s = 0; s < suits; s++)
                for (int n = 1; n <= 13; n++) deck.Add(CardHelper.MakeCard(s % 4, n));
            if (joker)
            {
                deck.Add(CardHelper.BlackJoker);
                deck.Add(CardHelper.RedJoker);
            }
            for (int i = deck.Count - 1; i > 0; i--)
            {
                int j = server.Rng.Next(i + 1);
                var t = deck[i]; deck[i] = deck[j]; deck[j] = t;
            }
            for (int i = 0; i < Players.Length; i++)
            {
                hands[i] = deck.GetRange(i * 13, 13).ToArray();
                rows[i] = null;
                specials[i] = FullCardType.Unknown;
                ready[i] = false;
            }
            for (int i = 0; i < Players.Length; i++) StandInServer.Send(Players[i], Begin(i));
            StandInServer.Log("room {0}: round {1} dealt", Id, index);
        }

        private BeginRoundMessage Begin(int seat)
        {
            var message = new BeginRoundMessage { Index = index, CardData = Pack(hands[seat]) };
            for (int i = 0; i < Players.Length; i++)
            {
                message.Confirms[Players[i].Id] = rows[i] != null;
                message.Scores[Players[i].Id] = totals[i];
            }
            return message;
        }

        /// <summary>Head (cards 0-2), middle (3-7), foot (8-12) of an arranged hand.</summary>
        private static ComboCard[] Rows(byte[] cards)
        {
            var head = new List<byte>(new ArraySegment<byte>(cards, 0, 3));
            var middle = new List<byte>(new ArraySegment<byte>(cards, 3, 5));
            var foot = new List<byte>(new ArraySegment<byte>(cards, 8, 5));
            var mid = new ComboCard(middle, ComboCardParser.Parse(middle));
            return new[] { new ComboCard(head, ComboCardParser.ParseHead(head, mid)), mid, new ComboCard(foot, ComboCardParser.Parse(foot)) };
        }

        /// <summary>mask: 13 four-bit indices into the dealt hand, slot p at bits (12-p)*4; 0 = special hand.</summary>
        public Result Confirm(Account account, long mask)
        {
            int seat = Array.IndexOf(Players, account);
            if (!dealing || rows[seat] != null) return Result.Failed;
            var hand = hands[seat];
            if (mask == 0)
            {
                var type = special ? FullCardParser.Parse(hand) : FullCardType.Unknown;
                if (type == FullCardType.Unknown) return Result.SpecialError;
                specials[seat] = type;
                rows[seat] = hand;
                return Result.Succeed;
            }
            var cards = new byte[13];
            var used = new bool[16];
            for (int p = 0; p < 13; p++)
            {
                int i = (int)((mask >> ((12 - p) * 4)) & 0xf);
                if (i > 12 || used[i]) return Result.NotFull;
                used[i] = true;
                cards[p] = hand[i];
            }
            var combos = Rows(cards);
            if (combos[0] > combos[1] || combos[1] > combos[2]) return Result.Head2FootError;
            rows[seat] = cards;
            return Result.Succeed;
        }

        public void AfterConfirm(Account account)
        {
            var message = new ConfirmRoundMessage();
            for (int i = 0; i < Players.Length; i++) message.Confirms[Players[i].Id] = rows[i] != null;
            Broadcast(message, account);
            if (Array.IndexOf(rows, null) < 0) EndRound();
        }

        private void EndRound()
        {
            dealing = false;
            int n = Players.Length;
            var combos = new ComboCard[n][];
            for (int i = 0; i < n; i++) combos[i] = specials[i] == FullCardType.Unknown ? Rows(rows[i]) : null;
            var score = new int[n];
            var info = new long[n];
            var weight = new int[n, 3];
            var slams = new int[n];
            for (int a = 0; a < n; a++)
            {
                for (int b = 0; b < n; b++)
                {
                    if (a == b) continue;
                    if (combos[a] == null || combos[b] == null)
                    {
                        int c = combos[a] != null ? -1 : combos[b] != null ? 1 : new FullCard(rows[a], specials[a]).CompareTo(new FullCard(rows[b], specials[b]));
                        score[a] += 3 * Math.Sign(c);
                        continue;
                    }
                    int won = 0;
                    for (int r = 0; r < 3; r++)
                    {
                        int c = combos[a][r].CompareTo(combos[b][r]);
                        if (c > 0) { score[a]++; weight[a, r]++; won++; }
                        else if (c < 0) score[a]--;
                    }
                    if (won == 3) { info[a] |= 1L << (33 + b); slams[a]++; }
                }
            }
            var message = new EndRoundMessage { Index = index, RoundTime = DateTime.Now.Ticks };
            for (int a = 0; a < n; a++)
            {
                // ClearingInfo: bits 0-3 special type, then per row 4 bits type and 4 bits weight
                // (opponents beaten in that row), 28 all-grand-slam, 33+seat grand slam on that seat.
                if (combos[a] == null) info[a] |= (long)specials[a];
                else for (int r = 0; r < 3; r++) info[a] |= ((long)combos[a][r].Type | (long)weight[a, r] << 4) << (4 + 8 * r);
                if (slams[a] == n - 1) info[a] |= 1L << 28;
                totals[a] += score[a];
                long id = Players[a].Id;
                message.CardDatas[id] = Pack(rows[a]);
                message.RoundScores[id] = score[a];
                message.TotalScores[id] = totals[a];
                message.ClearingInfos[id] = info[a];
                message.ReadyStates[id] = false;
            }
            lastEnd = message;
            Broadcast(message);
            StandInServer.Log("room {0}: round {1} scored {2}", Id, index, string.Join(",", score));
            if (index + 1 >= RoundCount) EndGame(false);
        }

        public void Ready(Account account, bool flag)
        {
            int seat = Array.IndexOf(Players, account);
            bool between = !dealing && index >= 0;
            if (between)
            {
                ready[seat] = flag;
                lastEnd.ReadyStates[account.Id] = flag;
            }
            var message = new ReadyRoundResponse();
            for (int i = 0; i < Players.Length; i++)
                if (Players[i] != null) message.ReadyStates[Players[i].Id] = ready[i];
            Broadcast(message);
            if (between && Array.IndexOf(ready, false) < 0) Deal();
        }

        private void EndGame(bool dismissed)
        {
            var message = new EndGameMessage { IsDismiss = dismissed, RoundTime = DateTime.Now.Ticks };
            var record = new RecordInfo { RoomId = Id, Time = message.RoundTime };
            for (int i = 0; i < Players.Length; i++)
            {
                message.TotalScores[Players[i].Id] = totals[i];
                record.Players.Add(new RecordPlayerInfo { Nick = Players[i].Nick, Score = totals[i] });
            }
            Broadcast(message);
            server.CloseRoom(this, record);
            // A game played to its end leaves the room open under its number, empty, for Renew (enter it again).
            if (!dismissed) server.OpenRoom(new Room(server, ModeMask, Id) { OwnerId = OwnerId });
        }
        #endregion

        #region dismissal vote
        private DismissRoomMessage VoteMessage()
        {
            var message = new DismissRoomMessage { PlayerId = voter, ExpirationTime = voteEnd };
            message.States.Add(votes);
            return message;
        }

        private void StartVote(Account account)
        {
            votes = new Dictionary<long, DismissRoomState>();
            foreach (var player in Players) votes[player.Id] = DismissRoomState.Waitting;
            votes[account.Id] = DismissRoomState.Confirmed;
            voter = account.Id;
            voteEnd = DateTime.Now.Ticks + VoteTime;
            Broadcast(VoteMessage());
            Resolve();
        }

        public void Vote(Account account, bool agree)
        {
            if (votes == null || votes[account.Id] != DismissRoomState.Waitting) return;
            votes[account.Id] = agree ? DismissRoomState.Confirmed : DismissRoomState.Cancel;
            Broadcast(VoteMessage());
            Resolve();
        }

        /// <summary>More than half agreeing dismisses the room; once that cannot happen, play goes on.</summary>
        private void Resolve()
        {
            int yes = 0, open = 0;
            foreach (var state in votes.Values)
            {
                if (state == DismissRoomState.Confirmed) yes++;
                else if (state == DismissRoomState.Waitting) open++;
            }
            if (yes * 2 > votes.Count)
            {
                votes = null;
                EndGame(true);
            }
            else if ((yes + open) * 2 <= votes.Count)
            {
                votes = null;
                Broadcast(new DismissRoomMessage { DismissFailed = true });
            }
        }

        /// <summary>An unanswered vote counts as agreeing once it expires.</summary>
        public void Tick(long now)
        {
            if (votes == null || now < voteEnd) return;
            foreach (var id in new List<long>(votes.Keys))
                if (votes[id] == DismissRoomState.Waitting) votes[id] = DismissRoomState.Confirmed;
            Broadcast(VoteMessage());
            Resolve();
        }
        #endregion
    }
}
