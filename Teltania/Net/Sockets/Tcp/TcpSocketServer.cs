/*
 * Holds the state kept for each TCP connection and declares the TCP server itself.
 * ServerClientContext carries a connection's socket, its server and an object the server attaches;
 * ChannelServerContext adds that connection's channel. TcpSocketServer is registered as the
 * ITcpServer implementation with NewOnEachRequest, so each Services.Create call builds a new
 * server.
 */
using System;
using System.Net.Sockets;
using Teltania;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;
using Teltania.Net.Sockets.Tcp;

internal sealed class ChannelServerContext : ServerClientContext
{
    private IChannel channel;

    public ChannelServerContext()
    {
    }

    public void SetChannel(IChannel channel)
    {
        // Replaces any channel set before; GetChannel returns null until this is called.
        this.channel = channel;
    }

    public IChannel GetChannel()
    {
        return this.channel;
    }
}

#region Client contexts

internal class ServerClientContext : ISocketServerClientContext
{
    private Socket socket;
    private ISocketServer server;
    /// <summary>
    /// Kept as a plain object and returned exactly as it was set.
    /// </summary>
    private Object serverContext;

    public ServerClientContext()
        : base()
    {
    }

    public Socket Socket
    {
        get { return this.socket; }
        set { this.socket = value; }
    }

    public ISocketServer Server
    {
        get { return this.server; }
        set { this.server = value; }
    }

    public object ServerContext
    {
        get { return this.serverContext; }
        set { this.serverContext = value; }
    }
}

#endregion

#region Server

[ImplementContract(ContractType = typeof(ITcpServer), CreationMode = ServiceCreationMode.NewOnEachRequest)]
internal sealed partial class TcpSocketServer : ISocketServer, ITcpServer
{
    /// <summary>
    /// These flags are volatile, so a change made on one thread is seen by readers on other threads
    /// without a lock.
    /// </summary>
    private volatile bool isStarted;
    private volatile bool isListening;
    private bool disposed;
    private volatile bool isStopping;
    private Socket listenSocket;
    private SocketAsyncEventArgs acceptEventArgs;
    private int clientCount;
    private EventHandler acceptCompletedHandler;
    private SocketServerSettings settings;

    public TcpSocketServer()
        : base()
    {
        // MessagePoolFactory.Default is one static pool, so every server that is constructed sets
        // the capacity of that same shared pool to 2000.
        MessagePoolFactory.Default.Capacity = 2000;
    }

    #region Events

    public event ActionCallback StartCompleted;
    public event ActionCallback StopCompleted;
    public event ActionCallback StartListeningCompleted;
    public event ActionCallback StopListeningCompleted;
    public event ActionCallback ClientConnected;
    public event ActionCallback DisconnectCompleted;

    public event MessageCallback MessageReceived;
    public event MessageCallback MessageSendCompleted;

    #endregion

}

#endregion Server
