namespace Teltania.Net
{
    using Teltania.ComponentModel;

    public delegate void ChannelEventHandler(object sender, IChannel channel);

    /// <summary>
    /// A conversation endpoint that sends, requests and closes through its communicator.
    /// </summary>
    public interface IChannel
    {
        ICommunicator Communicator { get; }
        /// @property Trạng thái kênh còn có thể giao tiếp.
        bool IsActive { get;  }
        /// @property Trạng thái kênh đảm bảo an toàn.
        bool IsSecured { get; }
        /// @property Phiên làm việc.
        ISession Session { get; set; }

        /// <summary>
        /// Callback overloads default to null, so callers may ignore completion.
        /// </summary>
        void Send(object message, MessageCallback callback = null);
        void SendAndWait(object message);
        void SendWithoutWait(object message, MessageCallback callback = null);

        void Request(object message, MessageCallback callback = null);
        /// <summary>
        /// Blocks until the reply arrives and returns it.
        /// </summary>
        object RequestAndWait(object message);
        void RequestWithoutWait(object message, MessageCallback callback = null);

        void Close(ActionCallback callback = null);
    }
}
