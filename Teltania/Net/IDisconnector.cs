/*
 * Closes a given channel and reports completion through an optional callback.
 */
namespace Teltania.Net
{
    public interface IDisconnector
    {
        void Disconnect(IChannel channel, ActionCallback callback = null);
    }
}
