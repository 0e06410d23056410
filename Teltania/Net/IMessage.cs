namespace Teltania.Net
{
    using Teltania.IO;

    /// <summary>
    /// Marks a value that travels over a channel.
    /// </summary>
    public interface IMessage
    {
    }

    /// <summary>
    /// Message that can be handed back to a pool.
    /// </summary>
    public interface IPoolableMessage : IMessage, IPoolableObject
    {
    }
}
