using System;
using System.Net;
using System.Net.Sockets;

namespace GameCommon.Net
{
    /// <summary>
    /// Picks the address family for a host, so an IPv6-only network still connects; lookups that
    /// fail throw.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// IPv4 when the host has an IPv4 address, IPv6 when it has only IPv6 ones.
        /// </summary>
        public static IPProtocol GetNetworkProtocolsFromDNS(string host)
        {
            bool hasIPv6 = false;
            foreach (var address in Dns.GetHostAddresses(host))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork) return IPProtocol.IPv4;
                if (address.AddressFamily == AddressFamily.InterNetworkV6) hasIPv6 = true;
            }
            return hasIPv6 ? IPProtocol.IPv6 : IPProtocol.IPv4;
        }

        public static IPAddress GetHostAddressForType(string host, IPProtocol type)
        {
            var family = type == IPProtocol.IPv4 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;
            foreach (var address in Dns.GetHostAddresses(host))
            {
                if (address.AddressFamily == family) return address;
            }
            throw new ArgumentException("No " + type + " address for host " + host);
        }
    }
}
