namespace Teltania.Net
{
    /// <summary>
    /// Base of the message types.
    /// </summary>
    public abstract class AbstractMessage : IMessage
    {
        protected AbstractMessage()
        {
        }
    }
}
