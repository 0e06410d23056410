/*
 * Buffer message that exposes its count and raw array publicly and returns itself to its pool
 * through the poolable Repool path.
 */
using System.Net.Sockets;
using Teltania.Net;

sealed class PooledBufferMessage : AbstractBinaryBufferMessage
{
    public int GetCount()
    {
        return mCount;
    }

    public void SetCount(int count)
    {
        mCount = count;
    }

    public void ReturnToPool()
    {
        ((Teltania.IO.IPoolableObject)this).Repool();
    }

    public byte[] GetBufferArray()
    {
        return mBuffer;
    }
}
