/*
 * A TCP client registered for ITcpClient, with a new instance made on each request. Each instance
 * gets its own receive and send event args pools. It also gets a receive buffer pool whose buffers
 * are made by one handler delegate shared across instances. IsConnected reports connection state
 * from the underlying socket.
 */
using System.Net.Sockets;
using Teltania;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;
using Teltania.Net.Sockets.Tcp;

#region Client

[ImplementContract(ContractType = typeof(ITcpClient), CreationMode = ServiceCreationMode.NewOnEachRequest)]
internal sealed partial class TcpSocketClient : ISocketClient, ITcpClient
{
    private Socket socket;
    private SocketAsyncEventArgs connectAsyncEventArgs;
    private volatile bool isConnecting;
    private readonly CreateBinaryBufferHandler createHandler;


    private SocketClientSettings settings;
    private int state;
    private static CreateBinaryBufferHandler createTcpHandler;

    public TcpSocketClient()
        : base()
    {
        this.receiveArgsPool = new SocketEventArgsPool();
        this.sendArgsPool = new SocketEventArgsPool();
        // The handler delegate is cached in a static field so that later instances reuse it
        // instead of creating a new delegate each time.
        if(createTcpHandler == null)
            createTcpHandler = CreateReceiveBuffer;

        this.createHandler = createTcpHandler;
        this.receiveBufferPool = BinaryBufferPool.Create<PooledBufferMessage>(this.createHandler);
    }

    #region Events

    public event ActionCallback ConnectCompleted;

    public event ActionCallback DisconnectCompleted;

    public event MessageCallback MessageReceived;
    public event MessageCallback MessageSendCompleted;

    #endregion Events

    #region Properties

    public bool IsConnected
    {
        get
        {
            // Returns false until a socket exists. After that it follows Socket.Connected, which
            // reflects the state as of the last send or receive, not a live check of the remote
            // end.
            return this.socket != null && this.socket.Connected;
        }
    }

    #endregion Properties
}

#endregion Client
