namespace Teltania.Net.Sockets.Tcp
{
    /// <summary>
    /// Socket server over TCP; the engine is created through Services.
    /// </summary>
    public interface ITcpServer : ISocketServer
    {
    }

    /// <summary>
    /// Socket client over TCP; the engine is created through Services.
    /// </summary>
    public interface ITcpClient : ISocketClient
    {
    }
}
