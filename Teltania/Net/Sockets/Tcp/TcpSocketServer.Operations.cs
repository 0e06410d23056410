/*
 * Runs a TCP listener from SocketServerSettings and accepts clients in a loop. Start binds and
 * listens, and with AutoListen it goes on to StartListening, which creates the accept argument
 * object and enters Accept. Accept keeps issuing accepts while listening. It handles synchronous
 * completions in its own loop and asynchronous ones through AcceptCompleted, and ProcessAccept
 * decides each time whether to continue. Each accepted socket gets a client context from settings
 * and a PendingClientState, which is stored in the context's ServerContext and read back by
 * GetState.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Teltania;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;

#region Server

/// <summary>
/// Listens on the settings' endpoint and accepts clients in a loop; each client gets the context
/// made by settings.CreateNewClientContext, which is the sender of every event about it.
/// </summary>
internal sealed partial class TcpSocketServer
{
    /// <summary>
    /// The backlog used when MaxConnections is zero or negative; a value of 0 gives a backlog of
    /// 100.
    /// </summary>
    private const int DefaultBacklog = 100;

    /// <summary>
    /// One receive buffer pool shared by all of this server's clients.
    /// </summary>
    private IBinaryBufferPool<PooledBufferMessage> receiveBufferPool = BinaryBufferPool.Create<PooledBufferMessage>(TcpSocketClient.CreateReceiveBuffer);

    public bool IsStarted
    {
        get { return isStarted; }
    }

    public bool IsListening
    {
        get { return isListening; }
    }

    public bool CanSendAndWait
    {
        get { return true; }
    }

    public bool CanSendWithoutWait
    {
        get { return true; }
    }

    /// <summary>
    /// Null handlers are skipped, so events and callbacks may be left unset.
    /// </summary>
    private static void Raise(ActionCallback handler, object sender, Exception error)
    {
        if (handler != null)
            handler(sender, error);
    }

    /// <summary>
    /// Binds and listens, then starts accepting when AutoListen is set; the callback runs last.
    /// </summary>
    public void Start(SocketServerSettings settings, ActionCallback callback = null)
    {
        this.settings = settings;
        try
        {
            EndPoint endpoint = settings.ListenOnEndpoint;
            listenSocket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Settings see the listening socket before it is bound.
            settings.RaiseListenSocketCreated(listenSocket);
            listenSocket.Bind(endpoint);
            listenSocket.Listen(settings.MaxConnections > 0 ? settings.MaxConnections : DefaultBacklog);
        }
        catch (Exception ex)
        {
            // A failed setup closes any half-made socket and reports the exception to
            // StartCompleted and then to the callback; isStarted is not set.
            CloseListenSocket();
            Raise(StartCompleted, this, ex);
            Raise(callback, this, ex);
            return;
        }

        isStarted = true;
        Raise(StartCompleted, this, null);
        // With AutoListen, the callback is passed on to StartListening, so it runs once, after
        // listening begins.
        if (settings.AutoListen)
            StartListening(callback);
        else
            Raise(callback, this, null);
    }

    public void Stop(ActionCallback callback = null)
    {
        // Stopping closes the listening socket but leaves accepted connections open.
        StopListening(null);
        Raise(StopCompleted, this, null);
        Raise(callback, this, null);
    }

    public void Shutdown()
    {
        Stop(null);
    }

    /// <summary>
    /// Starts the server first when its socket was closed by StopListening.
    /// </summary>
    public void StartListening(ActionCallback callback = null)
    {
        // After StopListening the socket is null, so this restarts through Start with the stored
        // settings and passes the callback along.
        if (listenSocket == null)
        {
            Start(settings, callback);
            return;
        }
        isListening = true;
        // A new argument object is made on each call; ProcessAccept compares against this field to
        // tell whether an error came from the current one.
        acceptEventArgs = new SocketAsyncEventArgs();
        acceptEventArgs.Completed += AcceptCompleted;
        // The events and the callback fire before the first accept is issued.
        Raise(StartListeningCompleted, this, null);
        Raise(callback, this, null);
        Accept(acceptEventArgs);
    }

    public void StopListening(ActionCallback callback = null)
    {
        isListening = false;
        // Clearing isListening before closing the socket stops the accept loop from issuing
        // another accept.
        isStarted = false;
        CloseListenSocket();
        Raise(StopListeningCompleted, this, null);
        Raise(callback, this, null);
    }

    private void CloseListenSocket()
    {
        // Swapping the field to null first means a second call finds nothing to close.
        Socket socket = listenSocket;
        listenSocket = null;
        if (socket != null)
            socket.Close();
    }

    private void Accept(SocketAsyncEventArgs args)
    {
        // Synchronous accepts are processed in this loop instead of by recursion; a true return
        // from AcceptAsync hands the next step to AcceptCompleted.
        while (isListening)
        {
            // Reused args need AcceptSocket reset to null so that AcceptAsync creates a new socket
            // for the next client.
            args.AcceptSocket = null;
            try
            {
                if (listenSocket.AcceptAsync(args))
                    return;
            }
            catch (Exception)
            {
                // The listening socket was closed by a stop.
                return;
            }
            if (!ProcessAccept(args))
                return;
        }
    }

    private void AcceptCompleted(object sender, SocketAsyncEventArgs e)
    {
        if (ProcessAccept(e))
            Accept(e);
    }

    /// <summary>
    /// Sets up the accepted client and tells whether to accept again.
    /// </summary>
    private bool ProcessAccept(SocketAsyncEventArgs e)
    {
        // An error continues the loop only while listening and only for the current args; an
        // accept broken by closing the socket ends it.
        if (e.SocketError != SocketError.Success)
            return isListening && e == acceptEventArgs;

        Socket socket = e.AcceptSocket;
        try
        {
            ISocketServerClientContext context = settings.CreateNewClientContext();
            // The state reports events with the context as sender. Each close lowers clientCount
            // once, since the state reports only its first close.
            PendingClientState state = new PendingClientState()
            {
                ClientContext = context,
                Socket = socket,
                Sender = context,
                ReceiveBufferPool = receiveBufferPool,
                ReceiveBufferSize = settings.ReceiveBufferSize,
                RepeatRead = settings.RepeatRead,
                RepoolAfterReadSucceeded = settings.RepoolAfterReadSuccceeded,
                RepoolAfterReadFailed = settings.RepoolAfterReadFailed,
                RepoolAfterSendSucceeded = settings.RepoolAfterSendSucceeded,
                RepoolAfterSendFailed = settings.RepoolAfterSendFailed,
                Received = (sender, message, error) => { MessageCallback h = MessageReceived; if (h != null) h(sender, message, error); },
                Sent = (sender, message, error) => { MessageCallback h = MessageSendCompleted; if (h != null) h(sender, message, error); },
                Closed = (sender, error) => { Interlocked.Decrement(ref clientCount); Raise(DisconnectCompleted, sender, error); }
            };
            // The context holds the state in ServerContext, which is how GetState finds it later.
            context.Socket = socket;
            context.Server = this;
            context.ServerContext = state;
            socket.NoDelay = settings.NoDelay;
            if (settings.SendBufferSize > 0)
                socket.SendBufferSize = settings.SendBufferSize;
            if (settings.ReceiveBufferSize > 0)
                socket.ReceiveBufferSize = settings.ReceiveBufferSize;
            // Settings see the client socket after the options above are set and before
            // ClientConnected.
            settings.RaiseClientSocketCreated(socket);

            // The client is counted only after setup succeeds, which matches the single decrement
            // in Closed.
            Interlocked.Increment(ref clientCount);
            Raise(ClientConnected, context, null);
            // Reading starts after ClientConnected, so handlers can prepare the context before
            // data arrives.
            if (settings.AutoRead)
                state.Read(null);
        }
        catch (Exception ex)
        {
            // A client whose setup fails is logged and its socket closed, and the accept loop
            // still continues.
            Log.Warning("Accepted client dropped: {0}", ex.Message);
            socket.Close();
        }
        // With RepeatListen off, the loop stops after one accepted client.
        return settings.RepeatListen && isListening;
    }

    /// <summary>
    /// The context must come from ProcessAccept, which stored its PendingClientState there.
    /// </summary>
    private static PendingClientState GetState(ISocketServerClientContext client)
    {
        return (PendingClientState)client.ServerContext;
    }

    public void Send(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null)
    {
        SendWithoutWait(client, message, callback);
    }

    /// <summary>
    /// Queues the message like SendWithoutWait and blocks until it has been sent.
    /// </summary>
    public void SendAndWait(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null)
    {
        // The wait ends on success or failure, because the send job's callback runs in both cases.
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            GetState(client).Send(message, (sender, msg, error) =>
            {
                if (callback != null)
                    callback(sender, msg, error);
                done.Set();
            });
            done.WaitOne();
        }
    }

    public void SendWithoutWait(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null)
    {
        GetState(client).Send(message, callback);
    }

    public void Read(ISocketServerClientContext client, MessageCallback callback = null)
    {
        GetState(client).Read(callback);
    }

    /// <summary>
    /// Closing goes through the client's state, so only the first call shuts the socket and lowers
    /// the client count.
    /// </summary>
    public void Disconnect(ISocketServerClientContext client, ActionCallback callback = null)
    {
        GetState(client).Close(null, callback);
    }
}

#endregion Server
