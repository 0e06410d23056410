/*
 * Message that exposes a concurrent byte stream together with its matching reader and writer.
 */
namespace Teltania.Net
{
    using Teltania.IO;

    public interface IConcurrentByteStreamMessage : IMessage
    {
        IConcurrentByteStream Stream { get; }
        IConcurrentContextReader Reader { get; }
        IConcurrentContextWriter Writer { get; }
    }
}
