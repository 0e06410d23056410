/*
 * Performs non-blocking send, request and close on behalf of a given channel, reporting the
 * outcome through callbacks.
 */
namespace Teltania.Net
{
    public interface IChannelHost
    {
        void SendWithoutWait(IChannel channel, object message, MessageCallback callback = null);

        void RequestWithoutWait(IChannel channel, object message, MessageCallback callback = null);

        void Close(IChannel channel, ActionCallback callback = null);
    }
}
