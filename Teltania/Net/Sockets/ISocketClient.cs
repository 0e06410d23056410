/*
 * Socket client contract. A client connects with settings or attaches an existing socket, sends
 * binary-buffer messages in blocking or non-blocking form, reads, disconnects and shuts down.
 * Outcomes surface through optional per-call callbacks and through the connect, disconnect,
 * receive and send events.
 */
namespace Teltania.Net.Sockets
{
    using System.Net.Sockets;

    public interface ISocketClient
    {
        event ActionCallback ConnectCompleted;
        event ActionCallback DisconnectCompleted;
        
        event MessageCallback MessageReceived;
        event MessageCallback MessageSendCompleted;

        bool IsConnected { get; }
        bool CanSendAndWait { get; }
        bool CanSendWithoutWait { get; }

        void Connect(SocketClientSettings settings, ActionCallback callback = null);
        void Disconnect(ActionCallback callback = null);

        void Send(IBinaryBufferMessage message, MessageCallback callback = null);
        void SendAndWait(IBinaryBufferMessage message, MessageCallback callback = null);
        void SendWithoutWait(IBinaryBufferMessage message, MessageCallback callback = null);

        void Read(MessageCallback callback = null);

        void Shutdown();

        void Attach(Socket socket);
    }
}
