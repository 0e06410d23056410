/*
 * Maps a message arriving on a channel to another object.
 */
namespace Teltania.Net
{

    public interface IMessageTransformer
    {
        object Transform(IChannel channel, object message);
    }
}
