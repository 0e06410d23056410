/*
 * Message whose contents are exposed through a parallel byte stream.
 */
namespace Teltania.Net
{
    using Teltania.IO;

    public interface IParallelByteStreamMessage : IMessage
    {
        IParallelByteStream Stream { get; }
    }
}
