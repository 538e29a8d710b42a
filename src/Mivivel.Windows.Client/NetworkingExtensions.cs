/*
 * Resolves a host name or address string through DNS and returns the first address of the favored
 * family, which is IPv4 by default.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Mivivel.Windows.Client
{
    public static class NetworkingExtensions
    {
        public static IPAddress ToIPAddress(this string hostNameOrAddress, bool favorIpV6 = false)
        {
            var favoredFamily = favorIpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

            var addresses = Dns.GetHostAddresses(hostNameOrAddress);

            // Falls back to the first address of any family, and returns null if DNS returns no
            // addresses.
            return addresses.FirstOrDefault(addr => addr.AddressFamily == favoredFamily) ?? addresses.FirstOrDefault();
        }
    }
}
