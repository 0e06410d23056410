/*
 * Concrete byte-stream message that adds nothing to ByteStreamMessage.
 */
namespace Teltania.Net
{
    public class Message : ByteStreamMessage
    {
        public Message()
            : base() { }
    }
}
