namespace Teltania.ComponentModel
{
    /// <summary>
    /// The party a channel belongs to: the server or client that created it.
    /// </summary>
    public interface ICommunicator
    {
    }
}
