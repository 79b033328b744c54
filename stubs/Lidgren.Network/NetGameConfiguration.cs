// Stand-in replacement of the networking library (not the real one): the fork's socket settings (local address and family).
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public class NetGameConfiguration
    {
        internal IPAddress LocalAddress { get; }
        internal AddressFamily AddressFamily { get; }

        public NetGameConfiguration(IPAddress localAddress, AddressFamily addressFamily)
        {
            LocalAddress = localAddress;
            AddressFamily = addressFamily;
        }
    }
}
