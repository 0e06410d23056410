/*
 * Exposes a message's bytes as an array, a start offset and a count.
 */
namespace Teltania.Net
{
    public interface IBinaryBufferMessage : IMessage
    {
        byte[] Buffer { get; }
        int Offset { get; }
        int Count { get; }
    }
}
