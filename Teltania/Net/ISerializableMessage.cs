/*
 * Message that writes itself out through a context writer.
 */
namespace Teltania.Net
{
    using Teltania.IO;

    public interface ISerializableMessage : IMessage
    {
        void Serialize(IContextWriter writer);
    }
}
