/*
 * Outgoing side of a connection: a connector connects and disconnects channels. It reports to its
 * host the creation of channels, connect and disconnect completion, received messages and send
 * completion.
 */
namespace Teltania.Net
{
    using Teltania.ComponentModel;

    public interface IConnector : IDisconnector
    {
        IConnectorHost Host { get; set; }
        bool IsConnected { get; }

        void Connect(ActionCallback callback = null);
    }

    public interface IConnectorHost
    {
        /// <summary>
        /// The host builds each channel from the transmitter and its tag.
        /// </summary>
        IChannel CreateNewChannel(IConnector sender, ITransmitter transmitter, object transmitterTag);
        void ConnectCompleted(IConnector sender, IChannel channel, System.Exception error);
        void DisconnectCompleted(IConnector sender, IChannel channel, System.Exception error);

        void MessageReceived(IConnector sender, IChannel channel, object message);
        void MessageSendCompleted(IConnector sender, IChannel channel, object message, System.Exception error);
    }
}
