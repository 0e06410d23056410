/*
 * Socket server contract. A server starts and stops, and listens separately from being started. It
 * sends to, reads from and disconnects individual clients, each identified by a client context.
 * Lifecycle, client-connection and message outcomes surface through events and through optional
 * per-call callbacks.
 */
namespace Teltania.Net.Sockets
{
    using System.Net.Sockets;

    /// <summary>
    /// Factory delegate with no arguments that produces a fresh client context.
    /// </summary>
    public delegate ISocketServerClientContext NewSocketServerClientContextHandler();

    public interface ISocketServer
    {
        event ActionCallback StartCompleted;
        event ActionCallback StopCompleted;
        event ActionCallback StartListeningCompleted;
        event ActionCallback StopListeningCompleted;

        event ActionCallback ClientConnected;
        event ActionCallback DisconnectCompleted;

        event MessageCallback MessageReceived;
        event MessageCallback MessageSendCompleted;

        bool IsStarted { get; }
        bool IsListening { get; }

        bool CanSendAndWait { get; }
        bool CanSendWithoutWait { get; }

        void Start(SocketServerSettings settings, ActionCallback callback = null);
        void Stop(ActionCallback callback = null);
        void Shutdown();

        void StartListening(ActionCallback callback = null);
        void StopListening(ActionCallback callback = null);

        void Send(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null);
        void SendAndWait(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null);
        void SendWithoutWait(ISocketServerClientContext client, IBinaryBufferMessage message, MessageCallback callback = null);

        void Read(ISocketServerClientContext client, MessageCallback callback = null);

        void Disconnect(ISocketServerClientContext client, ActionCallback callback = null);
    }

    /// <summary>
    /// Per-client context that links the client's socket, its server and an opaque server-side
    /// value.
    /// </summary>
    public interface ISocketServerClientContext
    {
        Socket Socket { get; set; }
        ISocketServer Server { get; set; }
        object ServerContext { get; set; }
    }

    /// <summary>
    /// Callback signature that passes a socket along with the sender.
    /// </summary>
    public delegate void SocketCallback(object sender, Socket socket);
}
