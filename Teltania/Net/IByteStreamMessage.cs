/*
 * Message whose contents are reached through a byte stream.
 */
namespace Teltania.Net
{
    using Teltania.IO;

    public interface IByteStreamMessage : IMessage
    {
        IByteStream Stream { get; }
    }
}
