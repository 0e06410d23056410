/*
 * Fragment of a larger message that says whether it includes the head and the tail.
 */
namespace Teltania.Net
{
    public interface IPartialMessage : IMessage
    {
        bool HasHead { get; }
        bool HasTail { get; }
    }
}
