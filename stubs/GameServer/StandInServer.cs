// Stand-in game server for local runs and tests (not the real server): accounts, lobby, shop and the tick thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using GameCommon.Net;
using GameCommon.Helpers;
using GameProtocol.Protocols;

namespace GameServerStub
{
    /// <summary>
    /// Runs on GameCommon's own server side; every handler runs on the tick thread. NetManager and
    /// PBHelper are static, so one instance runs per process.
    /// </summary>
    public sealed class StandInServer : INetListener
    {
        public const string AppIdentifier = "BGame";
        /// <summary>An account with this many unpaid orders gets no new one (PayProductResponse without an order id).</summary>
        public const int MaxUnpaidOrders = 3;
        public const string NoticeText = "Local stand-in server: rooms and records live in memory until it stops; accounts are kept in its file.";

        internal sealed class Account
        {
            public long Id;
            public string Name, Token, Nick, Icon = string.Empty, Ip = string.Empty;
            public int Coin, RefCode;
            public long Vip;
            public Room Room;
            public INetLinker Linker;
            public readonly List<RecordInfo> Records = new List<RecordInfo>();
        }

        private sealed class Order
        {
            public string Id;
            public Account Owner;
            public ProductInfo Product;
            public bool Paid;
        }

        private static StandInServer current;
        private static readonly ProductInfo[] products =
        {
            new ProductInfo { Id = 1, Type = ProductType.Silver, Name = "60 silver", Amount = 60, Price = 6 },
            new ProductInfo { Id = 2, Type = ProductType.Silver, Name = "320 silver", Amount = 320, Price = 30 },
            new ProductInfo { Id = 3, Type = ProductType.Fumonth, Name = "Month card", Amount = 30, Price = 30 }, // Fumonth: days (the shop shows Amount * rate as days)
        };

        private readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<INetLinker, Account> online = new Dictionary<INetLinker, Account>();
        private readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        private readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
        internal readonly Random Rng = new Random();
        private NetServer server;
        private PayService pay;
        private Thread thread;
        private volatile bool running;
        private long nextId = 100000, nextOrder;
        private Action unregister;
        private string store;

        /// <summary>Id of the last order made by PayProductRequest (for a test that then calls MarkPaid).</summary>
        public static string LastOrderId { get; private set; }

        /// <summary>store: the file that keeps the accounts across a stop and start (none if null).</summary>
        public void Start(int port, int payPort, string store = null)
        {
            if (current != null) throw new InvalidOperationException("a stand-in server already runs in this process");
            current = this;
            this.store = store;
            LoadAccounts();
            On<LoginRequest>(OnLogin);
            On<LogoutRequest>(OnLogout);
            On<CreateRoomRequest>(OnCreateRoom);
            On<QueryRoomRequest>(OnQueryRoom);
            On<EnterRoomRequest>(OnEnterRoom);
            On<LeaveRoomRequest>((l, m) => Call(l, a =>
            {
                if (a.Room != null) a.Room.Leave(a);
                else l.Send(new LeaveRoomResponse { Result = LeaveRoomResponse.Types.Result.Left, PlayerId = a.Id });
            }));
            On<DismissRoomConfirm>((l, m) => Call(l, a => a.Room?.Vote(a, m.Agree)));
            On<ConfirmRoundRequest>(OnConfirmRound);
            On<ReadyRoundRequest>(OnReadyRound);
            On<ChatContentRequest>((l, m) => Call(l, a => a.Room?.Broadcast(new ChatContentMessage { PlayerId = a.Id, Content = m.Content })));
            On<TakeNoticeRequest>((l, m) => l.Send(new TakeNoticeResponse { Content = NoticeText }));
            On<TakeRecordRequest>(OnTakeRecord);
            On<TakeProductsRequest>((l, m) => Call(l, a => l.Send(Products(a))));
            On<ChangeRefCodeRequest>(OnChangeRefCode);
            On<PayProductRequest>(OnPayProduct);
            On<ShareToTimelineRequest>((l, m) => { });

            server = NetManager.CreateServer(AppIdentifier);
            server.Listen(this);
            server.Start(port);
            if (payPort > 0) pay = new PayService(payPort);
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "stand-in server" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
            pay?.Stop();
            NetManager.StopServer(AppIdentifier);
            unregister?.Invoke();
            unregister = null;
            SaveAccounts();
            current = null;
        }

        // One string array an account: id, name, token, nick, icon, coin, referral code, VIP end (ticks).
        private void LoadAccounts()
        {
            if (store == null || !File.Exists(store)) return;
            foreach (var a in JsonSerializer.Deserialize<string[][]>(File.ReadAllText(store)))
            {
                var account = new Account { Id = long.Parse(a[0]), Name = a[1], Token = a[2], Nick = a[3], Icon = a[4], Coin = int.Parse(a[5]), RefCode = int.Parse(a[6]), Vip = long.Parse(a[7]) };
                accounts[account.Name] = account;
                nextId = Math.Max(nextId, account.Id);
            }
        }

        private void SaveAccounts()
        {
            if (store == null) return;
            var list = new List<string[]>();
            foreach (var a in accounts.Values)
                list.Add(new[] { a.Id.ToString(), a.Name, a.Token, a.Nick, a.Icon, a.Coin.ToString(), a.RefCode.ToString(), a.Vip.ToString() });
            File.WriteAllText(store, JsonSerializer.Serialize(list));
        }

        /// <summary>
        /// Marks an order paid, as only a test may: the buyer gets PayProductResult (empty Result)
        /// and CoinChangedMessage (silver) or VIPChangedMessage (month card). False if unknown or paid.
        /// </summary>
        public static bool MarkPaid(string orderId)
        {
            var self = current;
            if (self == null) return false;
            var done = new TaskCompletionSource<bool>();
            self.posted.Enqueue(() => done.SetResult(self.Deliver(orderId)));
            return done.Task.Wait(5000) && done.Task.Result;
        }

        // Handlers are taken back on Stop, so a later server (or test) in this process gets the messages alone.
        private void On<T>(Action<INetLinker, T> callback) where T : IMessage
        {
            PBHelper.Register(callback);
            unregister += () => PBHelper.Unregister(callback);
        }

        private void Run()
        {
            while (running)
            {
                NetManager.Tick();
                Action action;
                while (posted.TryDequeue(out action)) action();
                foreach (var room in new List<Room>(rooms.Values)) room.Tick(DateTime.Now.Ticks);
                Thread.Sleep(5);
            }
        }

        internal static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args));
        }

        internal static void Send(Account account, IMessage message)
        {
            if (account.Linker != null) account.Linker.Send(message);
        }

        private static void Call(INetLinker linker, Action<Account> action)
        {
            Account account;
            if (current.online.TryGetValue(linker, out account)) action(account);
        }

        internal int NewRoomId()
        {
            int id;
            do id = Rng.Next(100000, 1000000); while (rooms.ContainsKey(id));
            return id;
        }

        internal void OpenRoom(Room room)
        {
            rooms.Add(room.Id, room);
        }

        internal void CloseRoom(Room room, RecordInfo record)
        {
            rooms.Remove(room.Id);
            foreach (var player in room.Players)
            {
                if (player == null) continue;
                player.Room = null;
                if (record != null) player.Records.Add(record);
            }
            Log("room {0} closed", room.Id);
        }

        #region connections
        void INetListener.OnConnected(INetLinker linker)
        {
            Log("connected {0}:{1}", linker.Host, linker.Port);
        }

        void INetListener.OnDisconnected(INetLinker linker, NetDisconnectReason reason, NetBufferReader reader)
        {
            Log("disconnected {0}:{1} {2}", linker.Host, linker.Port, reason);
            Unbind(linker);
        }

        void INetListener.OnMessage(INetLinker linker, NetBufferReader reader)
        {
        }

        void INetListener.OnLogged(INetLinker linker, NetLogType type, string content)
        {
            if (type >= NetLogType.Warning) Log("net {0}: {1}", type, content);
        }

        private void Unbind(INetLinker linker)
        {
            Account account;
            if (!online.TryGetValue(linker, out account)) return;
            online.Remove(linker);
            account.Linker = null;
            account.Room?.SendStates();
        }
        #endregion

        #region login
        private static void OnLogin(INetLinker linker, LoginRequest request)
        {
            var self = current;
            string flag;
            bool register = request.Datas.TryGetValue("Register", out flag) && flag == "True";
            var response = new LoginResponse();
            response.Datas["RoomPrice"] = "1";
            response.Datas["GameModeMask"] = "15";
            if (register) response.Datas["Register"] = "True";
            Account account;
            self.accounts.TryGetValue(request.Account, out account);
            if (string.IsNullOrEmpty(request.Account) || string.IsNullOrEmpty(request.Token))
                response.Result = LoginResponse.Types.Result.ErrorInvalid;
            else if (register && account != null)
                response.Result = LoginResponse.Types.Result.ErrorExist;
            else if (!register && account == null)
                response.Result = LoginResponse.Types.Result.ErrorNoExist;
            else if (!register && account.Token != request.Token)
                response.Result = LoginResponse.Types.Result.ErrorValidate;
            if (response.Result != LoginResponse.Types.Result.Succeed)
            {
                Log("login {0} refused: {1}", request.Account, response.Result);
                linker.Send(response);
                return;
            }
            if (account == null)
            {
                string nick, icon;
                account = new Account { Id = ++self.nextId, Name = request.Account, Token = request.Token };
                account.Nick = request.Datas.TryGetValue("Nick", out nick) && nick != "" ? nick : request.Account;
                if (request.Datas.TryGetValue("Icon", out icon)) account.Icon = icon;
                self.accounts.Add(account.Name, account);
                self.SaveAccounts();
            }
            Account previous;
            if (self.online.TryGetValue(linker, out previous) && previous != account) self.Unbind(linker);
            if (account.Linker != null && account.Linker != linker)
            {
                account.Linker.Send(new LogoutResponse { Reason = LogoutResponse.Types.Reason.LoginOnOtherDevice });
                self.online.Remove(account.Linker);
            }
            account.Linker = linker;
            account.Ip = linker.Host;
            self.online[linker] = account;
            response.PlayerId = account.Id;
            response.Name = account.Name;
            response.Nick = account.Nick;
            response.Icon = account.Icon;
            response.Male = true;
            response.Ip = account.Ip;
            response.Coin = account.Coin;
            response.Vip = account.Vip;
            response.RoomId = account.Room != null ? account.Room.Id : 0;
            Log("login {0} as player {1}{2}", account.Name, account.Id, register ? " (registered)" : "");
            linker.Send(response);
        }

        private static void OnLogout(INetLinker linker, LogoutRequest request)
        {
            current.Unbind(linker);
            linker.Send(new LogoutResponse { Reason = LogoutResponse.Types.Reason.Passive });
        }
        #endregion

        #region rooms
        private static void OnCreateRoom(INetLinker linker, CreateRoomRequest request)
        {
            Call(linker, account =>
            {
                var self = current;
                if (account.Room != null)
                {
                    linker.Send(new EnterRoomResponse { Result = QueryRoomResult.ErrorInRoom });
                    return;
                }
                var room = Room.Create(self, request.ModeMask);
                if (room == null)
                {
                    linker.Send(new EnterRoomResponse { Result = QueryRoomResult.ErrorInvalid });
                    return;
                }
                self.rooms.Add(room.Id, room);
                room.OwnerId = account.Id;
                Log("room {0} created by {1}, mode 0x{2:x}", room.Id, account.Name, request.ModeMask);
                room.Enter(account);
            });
        }

        private static QueryRoomResult Check(Account account, int roomId, out Room room)
        {
            if (!current.rooms.TryGetValue(roomId, out room)) return QueryRoomResult.ErrorNoExist;
            if (account.Room != null && account.Room != room) return QueryRoomResult.ErrorInRoom;
            if (account.Room == null && room.IsFull) return QueryRoomResult.ErrorPlayerFull;
            return QueryRoomResult.Succeed;
        }

        private static void OnQueryRoom(INetLinker linker, QueryRoomRequest request)
        {
            Call(linker, account =>
            {
                Room room;
                var result = Check(account, request.RoomId, out room);
                linker.Send(new QueryRoomResponse { Result = result, RoomId = request.RoomId, ModeMask = room != null ? room.ModeMask : 0 });
            });
        }

        private static void OnEnterRoom(INetLinker linker, EnterRoomRequest request)
        {
            Call(linker, account =>
            {
                Room room;
                var result = Check(account, request.RoomId, out room);
                if (result == QueryRoomResult.Succeed) room.Enter(account);
                else linker.Send(new EnterRoomResponse { Result = result, RoomId = request.RoomId });
            });
        }

        private static void OnConfirmRound(INetLinker linker, ConfirmRoundRequest request)
        {
            Call(linker, account =>
            {
                var result = account.Room != null ? account.Room.Confirm(account, request.CardIndexMask) : ConfirmRoundResponse.Types.Result.Failed;
                linker.Send(new ConfirmRoundResponse { Result = result });
                if (result == ConfirmRoundResponse.Types.Result.Succeed) account.Room.AfterConfirm(account);
            });
        }

        private static void OnReadyRound(INetLinker linker, ReadyRoundRequest request)
        {
            Call(linker, account =>
            {
                if (account.Room != null) account.Room.Ready(account, request.Ready);
                else linker.Send(new ReadyRoundResponse());
            });
        }

        private static void OnTakeRecord(INetLinker linker, TakeRecordRequest request)
        {
            Call(linker, account =>
            {
                var response = new TakeRecordResponse();
                response.Records.AddRange(account.Records);
                linker.Send(response);
            });
        }
        #endregion

        #region shop
        private static TakeProductsResponse Products(Account account)
        {
            var response = new TakeProductsResponse { RefCode = account.RefCode, RefExtraRate = RefRate(account) };
            response.Products.AddRange(products);
            return response;
        }

        private static float RefRate(Account account)
        {
            return account.RefCode != 0 ? 0.1f : 0f;
        }

        private static void OnChangeRefCode(INetLinker linker, ChangeRefCodeRequest request)
        {
            Call(linker, account =>
            {
                bool ok = request.RefCode >= 100000 && request.RefCode <= 999999;
                if (ok) account.RefCode = request.RefCode;
                linker.Send(new ChangeRefCodeResponse { Result = ok, RefCode = account.RefCode, RefExtraRate = RefRate(account) });
            });
        }

        private static void OnPayProduct(INetLinker linker, PayProductRequest request)
        {
            Call(linker, account =>
            {
                var product = Array.Find(products, p => p.Id == request.Id);
                int unpaid = 0;
                foreach (var o in current.orders.Values) if (o.Owner == account && !o.Paid) unpaid++;
                if (product == null || unpaid >= MaxUnpaidOrders)
                {
                    Log("no order for {0}: product {1}, {2} unpaid orders open", account.Name, request.Id, unpaid);
                    linker.Send(new PayProductResponse());
                    return;
                }
                var order = new Order { Id = DateTime.Now.ToString("yyyyMMddHHmmss") + (++current.nextOrder).ToString("D4"), Owner = account, Product = product };
                current.orders.Add(order.Id, order);
                LastOrderId = order.Id;
                Log("order {0}: {1} for {2}, unpaid", order.Id, product.Name, account.Name);
                linker.Send(new PayProductResponse { OrderId = order.Id, Product = product });
            });
        }

        private bool Deliver(string orderId)
        {
            Order order;
            if (orderId == null || !orders.TryGetValue(orderId, out order) || order.Paid) return false;
            order.Paid = true;
            var account = order.Owner;
            Send(account, new PayProductResult { Product = order.Product, OrderId = order.Id });
            if (order.Product.Type == ProductType.Silver)
            {
                account.Coin += order.Product.Amount + (int)Math.Ceiling(order.Product.Amount * RefRate(account));
                Send(account, new CoinChangedMessage { Coin = account.Coin });
            }
            else
            {
                var from = account.Vip > DateTime.Now.Ticks ? new DateTime(account.Vip) : DateTime.Now;
                account.Vip = from.AddDays(order.Product.Amount * (1 + RefRate(account))).Ticks;
                Send(account, new VIPChangedMessage { Time = account.Vip });
            }
            Log("order {0} marked paid by a test", orderId);
            return true;
        }
        #endregion
    }
}
