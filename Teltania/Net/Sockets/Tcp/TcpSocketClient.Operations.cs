/*
 * Opens a TCP connection from SocketClientSettings and does all later socket work through one
 * PendingClientState built by Attach. Connect creates and configures the socket and starts an
 * asynchronous connect. ConnectDone attaches the socket, reports the result to ConnectCompleted
 * and to the caller, and can start the first read. Send, SendWithoutWait, SendAndWait and Read
 * forward to that state, so they need a successful Connect or Attach first. Disconnect is the
 * exception: without a state it only calls back. The state's hooks raise this client's events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Teltania;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;

#region Client

/// <summary>
/// Connects to the settings' endpoint; reads, sends and the close go through one
/// PendingClientState, and every event names this client as its sender.
/// </summary>
internal sealed partial class TcpSocketClient
{
    private SocketEventArgsPool receiveArgsPool;
    private SocketEventArgsPool sendArgsPool;
    private IBinaryBufferPool<PooledBufferMessage> receiveBufferPool;
    private PendingClientState connection;

    /// <summary>
    /// The receive pools use this factory; the server's pool uses it too.
    /// </summary>
    internal static IBinaryBuffer CreateReceiveBuffer()
    {
        return new PooledBufferMessage();
    }

    public bool CanSendAndWait
    {
        get { return true; }
    }

    public bool CanSendWithoutWait
    {
        get { return true; }
    }

    public void Connect(SocketClientSettings settings, ActionCallback callback = null)
    {
        this.settings = settings;
        try
        {
            EndPoint endpoint = settings.ConnectToEndpoint;
            socket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Settings see the new socket before it is bound or connected.
            settings.RaiseSocketCreated(socket);
            if (settings.BindToEndpoint != null)
                socket.Bind(settings.BindToEndpoint);
            socket.NoDelay = settings.NoDelay;
            // A size of zero or less leaves the socket's default value.
            if (settings.SendBufferSize > 0)
                socket.SendBufferSize = settings.SendBufferSize;
            if (settings.ReceiveBufferSize > 0)
                socket.ReceiveBufferSize = settings.ReceiveBufferSize;

            connectAsyncEventArgs = new SocketAsyncEventArgs();
            connectAsyncEventArgs.RemoteEndPoint = endpoint;
            // The caller's callback travels in UserToken to ConnectDone.
            connectAsyncEventArgs.UserToken = callback;
            connectAsyncEventArgs.Completed += ConnectDone;
            isConnecting = true;
            // A false return means the connect finished synchronously and Completed will not be
            // raised, so ConnectDone is called here.
            if (!socket.ConnectAsync(connectAsyncEventArgs))
                ConnectDone(socket, connectAsyncEventArgs);
        }
        catch (Exception ex)
        {
            // A failure during setup is reported like a failed connect: first the event, then the
            // callback.
            isConnecting = false;
            ReportConnect(callback, ex);
        }
    }

    /// <summary>
    /// ConnectCompleted is raised before the first read starts, so the connector has its channel
    /// when data arrives.
    /// </summary>
    private void ConnectDone(object sender, SocketAsyncEventArgs e)
    {
        isConnecting = false;
        Exception error = e.SocketError == SocketError.Success ? null : new SocketErrorException(e.SocketError);
        if (error == null)
            Attach(socket);
        ReportConnect((ActionCallback)e.UserToken, error);
        // AutoRead starts reading with no per-call callback, so incoming data is reported through
        // MessageReceived.
        if (error == null && settings.AutoRead)
            connection.Read(null);
    }

    private void ReportConnect(ActionCallback callback, Exception error)
    {
        ActionCallback handler = ConnectCompleted;
        if (handler != null)
            handler(this, error);
        if (callback != null)
            callback(this, error);
    }

    public void Attach(Socket socket)
    {
        // Attach also works without Connect; default settings are used when none were stored.
        SocketClientSettings s = settings ?? new SocketClientSettings();
        this.socket = socket;
        // Each hook reads the current event delegate at call time, so handlers added after Attach
        // are still reached.
        connection = new PendingClientState()
        {
            Socket = socket,
            Sender = this,
            ReceiveBufferPool = receiveBufferPool,
            ReceiveBufferSize = s.ReceiveBufferSize,
            RepeatRead = s.RepeatRead,
            RepoolAfterReadSucceeded = s.RepoolAfterReadSuccceeded,
            RepoolAfterReadFailed = s.RepoolAfterReadFailed,
            RepoolAfterSendSucceeded = s.RepoolAfterSendSucceeded,
            RepoolAfterSendFailed = s.RepoolAfterSendFailed,
            Received = (sender, message, error) => { MessageCallback h = MessageReceived; if (h != null) h(sender, message, error); },
            Sent = (sender, message, error) => { MessageCallback h = MessageSendCompleted; if (h != null) h(sender, message, error); },
            Closed = (sender, error) => { ActionCallback h = DisconnectCompleted; if (h != null) h(sender, error); }
        };
    }

    /// <summary>
    /// Without a connection, the callback still runs, with a null error.
    /// </summary>
    public void Disconnect(ActionCallback callback = null)
    {
        if (connection != null)
            connection.Close(null, callback);
        else if (callback != null)
            callback(this, null);
    }

    public void Shutdown()
    {
        Disconnect(null);
    }

    public void Send(IBinaryBufferMessage message, MessageCallback callback = null)
    {
        SendWithoutWait(message, callback);
    }

    /// <summary>
    /// Queues the message like SendWithoutWait and blocks until it has been sent.
    /// </summary>
    public void SendAndWait(IBinaryBufferMessage message, MessageCallback callback = null)
    {
        // The wait ends on success or failure, because FinishSend calls the job callback in both
        // cases.
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            connection.Send(message, (sender, msg, error) =>
            {
                if (callback != null)
                    callback(sender, msg, error);
                done.Set();
            });
            done.WaitOne();
        }
    }

    public void SendWithoutWait(IBinaryBufferMessage message, MessageCallback callback = null)
    {
        connection.Send(message, callback);
    }

    public void Read(MessageCallback callback = null)
    {
        connection.Read(callback);
    }
}

#endregion Client
