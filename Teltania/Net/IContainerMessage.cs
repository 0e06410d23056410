/*
 * Message that holds child messages, read by index.
 */
namespace Teltania.Net
{
    public interface IContainerMessage : IMessage
    {
        int ChildrenCount { get; }
        object GetChild(int index);
    }
}
