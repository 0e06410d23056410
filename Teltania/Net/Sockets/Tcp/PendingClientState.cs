/*
 * Holds per-connection context types: a SessionState with a private int state; a partial
 * PendingClientState with the client context, a closing flag, the owning server and two socket
 * event args pools; and a dictionary-backed SessionParameters.
 */
using System.Net.Sockets;
using Teltania.Collections;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;

#region Contexts

internal sealed class SessionState
{
    private int state;

    public SessionState()
    {
    }
}

internal sealed partial class PendingClientState
{
    public ISocketServerClientContext ClientContext;
    /// <summary>
    /// Marked volatile so that a closing flag set on one thread is seen by reads on other threads
    /// without a lock.
    /// </summary>
    public volatile bool IsClosing;
    private TcpSocketServer server;

    public PendingClientState()
    {
        this.receiveArgsPool = new SocketEventArgsPool();
        this.sendArgsPool = new SocketEventArgsPool();
    }
}

internal sealed class SessionParameters : Teltania.Collections.Dictionary<object, object>, ISessionParameters
{
    public SessionParameters()
    {
    }
}

#endregion Contexts
