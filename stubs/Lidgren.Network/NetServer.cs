// Stand-in replacement of the networking library (not the real one): the listening peer.
using System;
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public class NetServer : NetPeer
    {
        private Socket listener;

        public NetServer(NetPeerConfiguration config) : base(config)
        {
        }

        /// <summary>Listens on the configured address and Port (throws if taken); each accepted socket gets a thread.</summary>
        public override void Start()
        {
            if (running) return;
            var endPoint = new IPEndPoint(GameConfiguration != null ? GameConfiguration.LocalAddress : IPAddress.Any, Configuration.Port);
            // This stub listens for TCP connections and gives each accepted socket its own thread,
            // unlike Lidgren, whose peers exchange UDP datagrams over one bound socket.
            var s = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            s.Bind(endPoint);
            s.Listen(64);
            listener = s;
            base.Start();
            Log(NetIncomingMessageType.DebugMessage, "Listening on " + s.LocalEndPoint);
            Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var accepted = s.Accept();
                        var connection = new NetConnection(this, (IPEndPoint)accepted.RemoteEndPoint, accepted, NetConnectionStatus.None);
                        Run(connection.RunServer);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public override void Shutdown(string bye)
        {
            base.Shutdown(bye);
            listener?.Dispose();
        }
    }
}
