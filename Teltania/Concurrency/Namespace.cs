// Named by a using in SocketEventArgsPool.cs; no type of this part lives in it.
namespace Teltania.Concurrency
{
}
