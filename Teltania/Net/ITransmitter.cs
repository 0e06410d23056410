/*
 * Moves messages for a channel, and every call also takes a transmitter tag. The four Can flags
 * say which of the blocking and non-blocking send and request modes are available.
 */
namespace Teltania.Net
{
    using System;

    public delegate void MessageCallback(object sender, object message, Exception error);

    public interface ITransmitter
    {
        bool IsAlive(object transmitterTag, IChannel channel);

        bool CanSendAndWait { get; }
        bool CanSendWithoutWait { get; }
        bool CanRequestAndWait { get; }
        bool CanRequestWithoutWait { get; }

        void SendAndWait(object transmitterTag, IChannel channel, object message);
        void SendWithoutWait(object transmitterTag, IChannel channel, object message, MessageCallback callback);
        object RequestAndWait(object transmitterTag, IChannel channel, object message);
        void RequestWithoutWait(object transmitterTag, IChannel channel, object message, MessageCallback callback);
    }
}
