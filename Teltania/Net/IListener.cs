/*
 * Listening side of a connection: a listener starts and stops listening and disconnects channels.
 * It reports to its host start and stop completion, new channels, client connections,
 * disconnections, received messages and send completion.
 */
namespace Teltania.Net
{
    public interface IListener : IDisconnector
    {
        IListenerHost Host { get; set; }
        bool IsListening { get; }

        void StartListening(ActionCallback callback = null);
        void StopListening(ActionCallback callback = null);
    }

    public interface IListenerHost
    {
        void StartListeningCompleted(IListener sender, System.Exception error);
        void StopListeningCompleted(IListener sender, System.Exception error);
        /// <summary>
        /// As on the connector side, the host creates the channels for accepted clients from a
        /// transmitter and its tag.
        /// </summary>
        IChannel CreateNewChannel(IListener sender, ITransmitter transmitter, object transmitterTag);
        void ClientConnected(IListener sender, IChannel channel);
        void DisconnectCompleted(IListener sender, IChannel channel, System.Exception error);

        void MessageReceived(IListener sender, IChannel channel, object message);
        void MessageSendCompleted(IListener sender, IChannel channel, object message, System.Exception error);
    }
}
