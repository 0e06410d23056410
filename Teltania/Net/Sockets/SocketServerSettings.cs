/*
 * Holds the options a socket server reads when listening. These are the host and port or an
 * explicit listen endpoint, connection and buffer limits, listen, read and repool flags, events
 * that expose the listening and client sockets, and a factory for per-client context objects. The
 * listen endpoint is resolved in the ListenOnEndpoint getter, which prefers an explicitly set
 * endpoint and otherwise falls back to this machine's host name.
 */
using System;
using System.Net;
using System.Net.Sockets;


using Teltania;
namespace Teltania.Net
{
    namespace Sockets
    {
        public class SocketServerSettings
        {
            private string _Hostname;

            public string Hostname
            {
                get { return _Hostname; }
                set { _Hostname = value; }
            }

            private Int32 _Port;

            public Int32 Port
            {
                get { return _Port; }
                set { _Port = value; }
            }

            /// <summary>
            /// Defaults to IPv6, unlike the client settings, which default to IPv4.
            /// </summary>
            private AddressFamily _AddressFamily = AddressFamily.InterNetworkV6;

            public AddressFamily AddressFamily
            {
                get { return _AddressFamily; }
                set { _AddressFamily = value; }
            }

            private EndPoint _ListenOnEndpoint;

            public EndPoint ListenOnEndpoint
            {
                // Reading this property can change Hostname. When no endpoint is set and Hostname
                // is null or empty, the machine's DNS host name is stored in it, so later reads of
                // Hostname return that name. Example: Hostname null with Port 8080 sets Hostname
                // to the local name and returns an endpoint built for port 8080. With Port 0 the
                // name is still stored but null is returned.
                get
                {
                    EndPoint epn = null;

                    if (_ListenOnEndpoint != null)
                    {
                        epn = _ListenOnEndpoint;
                    }
                    else
                    {
                        if (this._Hostname == null || this._Hostname == string.Empty)
                        {
                            this._Hostname = System.Net.Dns.GetHostName();
                        }

                        if (!string.IsNullOrEmpty(this._Hostname) && this._Port > 0)
                        {
                            // The first argument is always null here, since this branch runs only
                            // when no explicit endpoint is stored.
                            epn = EndpointExtensions.Build(_ListenOnEndpoint, this._Hostname, this._Port, this._AddressFamily);
                        }
                    }

                    return epn;
                }
                set { _ListenOnEndpoint = value; }
            }

            private Int32 _MaxConnections;

            public Int32 MaxConnections
            {
                get { return _MaxConnections; }
                set { _MaxConnections = value; }
            }

            private Int32 _SendBufferSize = -1;

            public Int32 SendBufferSize
            {
                get { return _SendBufferSize; }
                set { _SendBufferSize = value; }
            }

            private Int32 _ReceiveBufferSize = -1;

            public Int32 ReceiveBufferSize
            {
                get { return _ReceiveBufferSize; }
                set { _ReceiveBufferSize = value; }
            }

            /// <summary>
            /// The auto, repeat and repool flags all default to true; NoDelay defaults to false.
            /// </summary>
            private bool _AutoRead = true;

            public bool AutoRead
            {
                get { return _AutoRead; }
                set { _AutoRead = value; }
            }

            private bool _AutoListen = true;

            public bool AutoListen
            {
                get { return _AutoListen; }
                set { _AutoListen = value; }
            }

            private bool _RepeatListen = true;

            public bool RepeatListen
            {
                get { return _RepeatListen; }
                set { _RepeatListen = value; }
            }

            private bool _RepeatRead = true;

            public bool RepeatRead
            {
                get { return _RepeatRead; }
                set { _RepeatRead = value; }
            }

            private bool _RepoolAfterReadSuccceeded = true;

            public bool RepoolAfterReadSuccceeded
            {
                get { return _RepoolAfterReadSuccceeded; }
                set { _RepoolAfterReadSuccceeded = value; }
            }

            private bool _RepoolAfterReadFailed = true;

            public bool RepoolAfterReadFailed
            {
                get { return _RepoolAfterReadFailed; }
                set { _RepoolAfterReadFailed = value; }
            }

            private bool _RepoolAfterSendSucceeded = true;

            public bool RepoolAfterSendSucceeded
            {
                get { return _RepoolAfterSendSucceeded; }
                set { _RepoolAfterSendSucceeded = value; }
            }

            private bool _RepoolAfterSendFailed = true;

            public bool RepoolAfterSendFailed
            {
                get { return _RepoolAfterSendFailed; }
                set { _RepoolAfterSendFailed = value; }
            }

            private bool _NoDelay;

            public bool NoDelay
            {
                get { return _NoDelay; }
                set { _NoDelay = value; }
            }

            /// <summary>
            /// Both socket events are raised only by assembly-internal code and pass these settings
            /// as sender. A local copy of each delegate guards against a concurrent unsubscribe
            /// between the null check and the call.
            /// </summary>
            public event SocketCallback ListenSocketCreated;

            internal void RaiseListenSocketCreated(Socket listenSocket)
            {
                SocketCallback handler = ListenSocketCreated;
                if (handler != null)
                {
                    handler(this, listenSocket);
                }
            }

            public event SocketCallback ClientSocketCreated;

            internal void RaiseClientSocketCreated(Socket clientSocket)
            {
                SocketCallback handler = ClientSocketCreated;
                if (handler != null)
                {
                    handler(this, clientSocket);
                }
            }

            /// <summary>
            /// Defaults to a factory returning a new ServerClientContext on every call; it can be
            /// replaced with any delegate of this handler type.
            /// </summary>
            public NewSocketServerClientContextHandler CreateNewClientContext { get; set; } = new NewSocketServerClientContextHandler(() => new ServerClientContext());
        }
    }
}
