/*
 * Supplies backing arrays to the ByteStream base, taking them from the default binary buffer pool
 * and falling back to a plain new array when no pool is set.
 */
using System;
using Teltania.IO;


internal sealed class PooledByteStream : Teltania.IO.ByteStream
{
    private IBinaryBufferPool pool = BinaryBufferPool.Default;
    private IBinaryBuffer currentBuffer;

    public PooledByteStream() 
        : base()
    { }

    protected override void OnAllocateBuffer(Int32 size, out Byte[] buffer, out Int32 offset, out Int32 remaining)
    {
        if (this.pool != null)
        {
            // Only one pooled buffer is held at a time, so the previous one goes back to the pool
            // before the new one is taken.
            if (this.currentBuffer != null)
                this.currentBuffer.Repool();

            this.currentBuffer = this.pool.Allocate(size);

            buffer = this.currentBuffer.Buffer;
            offset = this.currentBuffer.StartOffset;
            // Remaining comes from the pooled buffer's allocated space, which can differ from the
            // requested size.
            remaining = this.currentBuffer.AllocatedSpace;
        }
        else
        {
            buffer = new Byte[size];
            offset = 0;
            remaining = size;
        }
    }
}
