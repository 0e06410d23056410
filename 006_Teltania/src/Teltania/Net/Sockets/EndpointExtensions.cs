using System.Net;
using System.Net.Sockets;

namespace Teltania.Net.Sockets
{
    public static class EndpointExtensions
    {
        /// <summary>
        /// Builds an endpoint from a host name or address text and a port, taking the first address
        /// of the wanted family (or the first address at all when the name has none of it).
        /// </summary>
        public static EndPoint Build(this EndPoint endpoint, string hostname, int port, AddressFamily family)
        {
            IPAddress address;
            if (!IPAddress.TryParse(hostname, out address))
            {
                IPAddress[] addresses = Dns.GetHostAddresses(hostname);
                foreach (IPAddress a in addresses)
                {
                    if (a.AddressFamily == family)
                    {
                        address = a;
                        break;
                    }
                }
                if (address == null && addresses.Length > 0)
                    address = addresses[0];
            }
            return new IPEndPoint(address, port);
        }
    }
}
