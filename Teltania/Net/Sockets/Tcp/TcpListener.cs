/*
 * Specialises the socket listener for TCP. The server is resolved through Services.Create for
 * ITcpServer, and the only transmit mode reported as available is sending without waiting.
 */
using Teltania;


namespace Teltania.Net
{
    namespace Sockets
    {
        namespace Tcp
        {
            public class TcpListener : SocketListenerBase
            {
                public TcpListener()
                {
                }

                protected override ISocketServer OnCreateServer()
                {
                    return Services.Create<ITcpServer>();
                }

                protected override bool CanSendAndWait { get { return false; } }
                protected override bool CanSendWithoutWait { get { return true; } }

                protected override bool CanRequestAndWait { get { return false; } }
                protected override bool CanRequestWithoutWait { get { return false; } }
            }
        }
    }
}
