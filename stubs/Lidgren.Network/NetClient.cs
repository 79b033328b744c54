// Stand-in replacement of the networking library (not the real one): the connecting peer (one connection at a time).
using System;
using System.Net;

namespace Lidgren.Network
{
    public class NetClient : NetPeer
    {
        private NetConnection connection;

        public NetClient(NetPeerConfiguration config) : base(config)
        {
        }

        /// <summary>Returns at once; Connected or Disconnected (with the reason) arrives as a status message.</summary>
        public NetConnection Connect(string host, int port)
        {
            if (!running) throw new InvalidOperationException("Must call Start() first");
            if (connection != null && connection.Status != NetConnectionStatus.Disconnected) throw new InvalidOperationException("Connect attempt failed; Already connected");
            var conn = new NetConnection(this, new IPEndPoint(IPAddress.Parse(host), port), null, NetConnectionStatus.InitiatedConnect);
            connection = conn;
            Run(conn.RunClient);
            return conn;
        }

        public override void Shutdown(string bye)
        {
            base.Shutdown(bye);
            connection?.Close(bye, true);
        }
    }
}
