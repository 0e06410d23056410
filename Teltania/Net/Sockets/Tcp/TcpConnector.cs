/*
 * A socket connector over TCP that gets its client from the service registry, supports both send
 * modes and refuses requests.
 */
using Teltania;


namespace Teltania.Net
{
    namespace Sockets
    {
        namespace Tcp
        {
            /// <summary>
            /// TCP connector whose client comes from the service registry; requests are not
            /// supported.
            /// </summary>
            public class TcpConnector : SocketConnectorBase
            {
                public TcpConnector()
                {
                }

                protected override ISocketClient OnCreateClient()
                {
                    // Runs only once per connector, since the base class keeps and reuses the
                    // client it returns.
                    return Services.Create<ITcpClient>();
                }

                protected override bool CanSendAndWait { get { return true; } }
                protected override bool CanSendWithoutWait { get { return true; } }

                /// <summary>
                /// Matches the base class, where both request methods throw NotSupportedException.
                /// </summary>
                protected override bool CanRequestAndWait { get { return false; } }
                protected override bool CanRequestWithoutWait { get { return false; } }
            }
        }
    }
}
