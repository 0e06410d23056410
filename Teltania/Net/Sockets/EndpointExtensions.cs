using System.Net;
using System.Net.Sockets;

namespace Teltania.Net.Sockets
{
    public static class EndpointExtensions
    {
        /// <summary>
        /// Builds an endpoint from a host name or address text and a port, taking the first address
        /// of the wanted family.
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
            }
            return new IPEndPoint(address, port);
        }
    }
}
