using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Privenex.Infrastructure
{
    public static class NetworkUtilities
    {
        /// <summary>
        /// This machine's first IPv4 address, or null when it has none.
        /// </summary>
        public static string GetLocalIPAddress() =>
            Dns.GetHostEntry(Dns.GetHostName()).AddressList
               .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork)?.ToString();
    }
}
