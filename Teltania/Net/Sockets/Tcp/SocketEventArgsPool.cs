/*
 * Object pool specialised for pooled socket event arguments.
 */
using Teltania.Concurrency;
using Teltania.IO;
using Teltania.Net;

sealed class SocketEventArgsPool : ObjectPool<PooledSocketEventArgs>
{
}
