/*
 * Holds the options a socket client reads when connecting. These are the target host and port or
 * an explicit endpoint, an optional local bind endpoint, socket options, read and repool flags,
 * and an event that exposes each created socket. The connection endpoint is resolved in the
 * ConnectToEndpoint getter, where an explicitly set endpoint takes precedence over hostname and
 * port.
 */
using System;
using System.Net;
using System.Net.Sockets;


using Teltania;
namespace Teltania.Net
{
    namespace Sockets
    {
        public class SocketClientSettings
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
            /// Defaults to IPv4; it is only used when the endpoint is built from hostname and port.
            /// </summary>
            private AddressFamily _AddressFamily = AddressFamily.InterNetwork;

            public AddressFamily AddressFamily
            {
                get { return _AddressFamily; }
                set { _AddressFamily = value; }
            }

            private EndPoint _ConnectToEndpoint;

            public System.Net.EndPoint ConnectToEndpoint
            {
                // Nothing is cached: with no explicit endpoint, every read builds a new one from
                // the current Hostname, Port and AddressFamily. Example: Hostname set with Port 0
                // gives null, Hostname set with Port 5000 gives the built endpoint, and an empty
                // Hostname gives null whatever the port.
                get
                {
                    EndPoint epn = null;

                    if (_ConnectToEndpoint != null)
                    {
                        epn = _ConnectToEndpoint;
                    }
                    else if (!string.IsNullOrEmpty(this._Hostname) && this._Port > 0)
                    {
                        // The first argument is always null here, because this branch runs only
                        // when no explicit endpoint was stored.
                        epn = EndpointExtensions.Build(_ConnectToEndpoint, this._Hostname, this._Port, this._AddressFamily);
                    }

                    return epn;
                }
                set { _ConnectToEndpoint = value; }
            }

            private EndPoint _BindToEndpoint;

            public EndPoint BindToEndpoint
            {
                get { return _BindToEndpoint; }
                set { _BindToEndpoint = value; }
            }

            private bool _NoDelay;

            public bool NoDelay
            {
                get { return _NoDelay; }
                set { _NoDelay = value; }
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
            /// AutoRead, RepeatRead and the four repool flags all default to true, so a caller
            /// turns behaviour off rather than on.
            /// </summary>
            private bool _AutoRead = true;

            public bool AutoRead
            {
                get { return _AutoRead; }
                set { _AutoRead = value; }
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

            /// <summary>
            /// Hands each new client socket to subscribers with this settings object as sender;
            /// only code inside the assembly can raise it.
            /// </summary>
            public event SocketCallback SocketCreated;

            internal void RaiseSocketCreated(Socket clientSocket)
            {
                // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
                // between the check and the call.
                SocketCallback handler = SocketCreated;
                if (handler != null)
                {
                    handler(this, clientSocket);
                }
            }
        }
    }
}
