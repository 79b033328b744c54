// Stand-in replacement of the networking library (not the real one): one TCP connection with handshake and frames.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Lidgren.Network
{
    /// <summary>
    /// Frame: [int32 body length][kind][sequence channel][body]. The connecting side sends Hello (its
    /// id, app identifier); the server answers Accept (its id) or Bye (reason). TCP keeps every
    /// delivery method reliable and ordered.
    /// </summary>
    public class NetConnection
    {
        internal const byte Hello = 0, Accept = 1, Bye = 2, Data = 3, Ping = 4;

        public object Tag { get; set; }
        public long RemoteUniqueIdentifier { get; private set; }
        public NetConnectionStatus Status => status;
        public IPEndPoint RemoteEndPoint { get; }
        public NetPeer Peer { get; }

        internal long LastReceived;

        private volatile NetConnectionStatus status;
        private Socket socket;
        private NetworkStream stream;
        private BinaryReader reader;
        private readonly object sendLock = new object();
        private int closed;

        internal NetConnection(NetPeer peer, IPEndPoint remote, Socket socket, NetConnectionStatus status)
        {
            Peer = peer;
            RemoteEndPoint = remote;
            this.socket = socket;
            this.status = status;
        }

        public NetSendResult SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel)
        {
            if (status != NetConnectionStatus.Connected) return NetSendResult.FailedNotConnected;
            // The delivery method argument is ignored. Unlike the library, which queues outgoing
            // messages for its own network thread to send, this writes the frame to the socket on
            // the caller's thread and returns only after that write ends.
            return Send(Data, (byte)sequenceChannel, msg.Data, msg.LengthBytes) ? NetSendResult.Sent : NetSendResult.Dropped;
        }

        public void Disconnect(string byeMessage)
        {
            Close(byeMessage, true);
        }

        internal bool Send(byte kind, byte channel, byte[] body, int count)
        {
            var frame = new byte[count + 6];
            BinaryPrimitives.WriteInt32LittleEndian(frame, count);
            frame[4] = kind;
            frame[5] = channel;
            Buffer.BlockCopy(body, 0, frame, 6, count);
            try
            {
                lock (sendLock) stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The first call wins: it reports Disconnected with its reason (unless told not to).</summary>
        internal void Close(string reason, bool bye, bool report = true)
        {
            if (Interlocked.Exchange(ref closed, 1) != 0) return;
            if (bye && status == NetConnectionStatus.Connected) Send(Bye, 0, Text(reason), Text(reason).Length);
            // Unlike the library, the status here goes straight from Connected to Disconnected,
            // with no Disconnecting step between them.
            status = NetConnectionStatus.Disconnected;
            Peer.Remove(this);
            var s = socket;
            if (s != null)
            {
                // Half-close so the bye still arrives; the reader ends on the remote's close.
                try { s.Shutdown(SocketShutdown.Send); } catch (Exception) { }
                Task.Delay(2000).ContinueWith(_ => s.Dispose());
            }
            if (report) Peer.EnqueueText(NetIncomingMessageType.StatusChanged, this, NetConnectionStatus.Disconnected, reason);
        }

        internal void RunClient()
        {
            int timeout = Peer.TimeoutMilliseconds;
            try
            {
                var config = Peer.GameConfiguration;
                var s = new Socket(config != null ? config.AddressFamily : RemoteEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                if (config != null) s.Bind(new IPEndPoint(config.LocalAddress, 0));
                socket = s;
                if (!s.ConnectAsync(RemoteEndPoint).Wait(timeout)) throw new TimeoutException();
                Open(timeout);
                var hello = NetPeer.Pack(w => { w.Write(Peer.UniqueIdentifier); w.Write(Peer.Configuration.AppIdentifier); });
                Send(Hello, 0, hello, hello.Length);
                byte kind, channel;
                var body = ReadFrame(out kind, out channel);
                if (kind == Bye)
                {
                    Close(new BinaryReader(new MemoryStream(body)).ReadString(), false);
                    return;
                }
                if (kind != Accept) throw new InvalidDataException();
                RemoteUniqueIdentifier = BitConverter.ToInt64(body, 0);
            }
            catch (Exception)
            {
                Close(NetPeer.NoResponse, false);
                return;
            }
            Connected();
        }

        internal void RunServer()
        {
            try
            {
                Open(Peer.TimeoutMilliseconds);
                byte kind, channel;
                var body = ReadFrame(out kind, out channel);
                string reason = null, app = null;
                if (kind == Hello)
                {
                    var r = new BinaryReader(new MemoryStream(body));
                    RemoteUniqueIdentifier = r.ReadInt64();
                    app = r.ReadString();
                }
                if (app == null) reason = "Handshake data validation failed";
                else if (app != Peer.Configuration.AppIdentifier) reason = "Wrong application identifier!";
                else if (Peer.ConnectionCount >= Peer.Configuration.MaximumConnections) reason = "Server full";
                if (reason != null)
                {
                    Peer.Log(NetIncomingMessageType.WarningMessage, "Rejected " + RemoteEndPoint + ": " + reason);
                    Send(Bye, 0, Text(reason), Text(reason).Length);
                    Close(reason, false, false);
                    return;
                }
                var accept = BitConverter.GetBytes(Peer.UniqueIdentifier);
                Send(Accept, 0, accept, accept.Length);
            }
            catch (Exception)
            {
                Close(NetPeer.NoResponse, false, false);
                return;
            }
            Connected();
        }

        private void Open(int timeout)
        {
            stream = new NetworkStream(socket, false);
            reader = new BinaryReader(stream);
            socket.ReceiveTimeout = timeout;
        }

        private void Connected()
        {
            if (closed != 0) return;
            socket.ReceiveTimeout = 0;
            LastReceived = Environment.TickCount64;
            status = NetConnectionStatus.Connected;
            Peer.Add(this);
            Peer.EnqueueText(NetIncomingMessageType.StatusChanged, this, NetConnectionStatus.Connected, "Connected");
            try
            {
                while (true)
                {
                    byte kind, channel;
                    var body = ReadFrame(out kind, out channel);
                    LastReceived = Environment.TickCount64;
                    if (closed != 0) continue;
                    if (kind == Data) Peer.Enqueue(NetIncomingMessageType.Data, this, channel, body, body.Length);
                    else if (kind == Bye)
                    {
                        Close(new BinaryReader(new MemoryStream(body)).ReadString(), false);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Closed without a bye: the remote side is gone, as a silent peer would time out.
                Close(NetPeer.TimedOut, false);
            }
            socket.Dispose();
        }

        private byte[] ReadFrame(out byte kind, out byte channel)
        {
            int count = reader.ReadInt32();
            kind = reader.ReadByte();
            channel = reader.ReadByte();
            var body = reader.ReadBytes(count);
            if (body.Length < count) throw new EndOfStreamException();
            return body;
        }

        private static byte[] Text(string text)
        {
            return NetPeer.Pack(w => w.Write(text));
        }
    }
}
