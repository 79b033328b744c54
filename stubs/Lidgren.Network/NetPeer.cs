// Stand-in replacement of the networking library (not the real one): a peer whose events queue up for ReadMessage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// Background threads move socket frames into a queue; the owner drains it with ReadMessage on its
    /// own thread. A timer pings every connection and drops those silent for ConnectionTimeout.
    /// </summary>
    public abstract class NetPeer
    {
        internal const string NoResponse = "Failed to establish connection - no response from remote host";
        internal const string TimedOut = "Connection timed out";

        internal readonly NetPeerConfiguration Configuration;
        internal readonly long UniqueIdentifier = Random.Shared.NextInt64(1, long.MaxValue);
        internal NetGameConfiguration GameConfiguration;
        protected bool running;

        private readonly ConcurrentQueue<NetIncomingMessage> incoming = new ConcurrentQueue<NetIncomingMessage>();
        private readonly ConcurrentBag<NetIncomingMessage> pool = new ConcurrentBag<NetIncomingMessage>();
        private readonly List<NetConnection> connections = new List<NetConnection>();
        private Timer heartbeat;

        protected NetPeer(NetPeerConfiguration config)
        {
            Configuration = config;
        }

        /// <summary>Throws once started, or for IPv6 where the system has none.</summary>
        public void InitCustomConfig(NetGameConfiguration config)
        {
            if (running) throw new InvalidOperationException("Peer already started");
            if (config.AddressFamily == AddressFamily.InterNetworkV6 && !Socket.OSSupportsIPv6) throw new NotSupportedException("IPv6 is not supported");
            GameConfiguration = config;
        }

        /// <summary>
        /// The base Start only marks the peer running and starts a timer that runs Heartbeat every
        /// 250 ms; in Lidgren, Start itself binds the socket and spawns the networking thread.
        /// </summary>
        public virtual void Start()
        {
            if (running) return;
            running = true;
            heartbeat = new Timer(_ => Heartbeat(), null, 250, 250);
        }

        /// <summary>
        /// The base Shutdown works at once on the calling thread, disposing the timer and closing
        /// each listed connection before it returns, while Lidgren's Shutdown only requests a
        /// shutdown that its network thread carries out later.
        /// </summary>
        public virtual void Shutdown(string bye)
        {
            running = false;
            heartbeat?.Dispose();
            foreach (var connection in Connections()) connection.Close(bye, true);
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage im;
            return incoming.TryDequeue(out im) ? im : null;
        }

        public void Recycle(NetIncomingMessage im)
        {
            im.SenderConnection = null;
            pool.Add(im);
        }

        internal void Enqueue(NetIncomingMessageType type, NetConnection sender, int channel, byte[] data, int count)
        {
            if (!Configuration.IsMessageTypeEnabled(type)) return;
            NetIncomingMessage im;
            if (!pool.TryTake(out im)) im = new NetIncomingMessage();
            if (im.Data == null || im.Data.Length < count) im.Data = new byte[count];
            Buffer.BlockCopy(data, 0, im.Data, 0, count);
            im.MessageType = type;
            im.SenderConnection = sender;
            im.SequenceChannel = channel;
            im.LengthBytes = count;
            im.PositionInBytes = 0;
            incoming.Enqueue(im);
        }

        /// <summary>A status message holds the status byte then the reason; a log message only the text.</summary>
        internal void EnqueueText(NetIncomingMessageType type, NetConnection sender, NetConnectionStatus? status, string text)
        {
            var data = Pack(w => { if (status.HasValue) w.Write((byte)status.Value); w.Write(text); });
            Enqueue(type, sender, 0, data, data.Length);
        }

        internal void Log(NetIncomingMessageType type, string text)
        {
            EnqueueText(type, null, null, text);
        }

        internal int TimeoutMilliseconds => (int)(Configuration.ConnectionTimeout * 1000);

        internal void Add(NetConnection connection)
        {
            lock (connections) connections.Add(connection);
        }

        internal void Remove(NetConnection connection)
        {
            lock (connections) connections.Remove(connection);
        }

        internal int ConnectionCount
        {
            get { lock (connections) return connections.Count; }
        }

        internal static byte[] Pack(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }

        internal static void Run(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private NetConnection[] Connections()
        {
            lock (connections) return connections.ToArray();
        }

        private void Heartbeat()
        {
            foreach (var connection in Connections())
            {
                if (Environment.TickCount64 - connection.LastReceived > TimeoutMilliseconds) connection.Close(TimedOut, false);
                else connection.Send(NetConnection.Ping, 0, Array.Empty<byte>(), 0);
            }
        }
    }
}
