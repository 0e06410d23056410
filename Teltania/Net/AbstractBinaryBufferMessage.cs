/*
 * Base message that exposes one byte-array slice through both IHasByteArray and
 * IBinaryBufferMessage. Each interface member is an explicit implementation that forwards to a
 * protected virtual accessor. A subclass that overrides one accessor therefore changes what both
 * interfaces report.
 */
using System;
using Teltania.IO;

namespace Teltania.Net
{
    public abstract class AbstractBinaryBufferMessage : AbstractPoolableMessage, IBinaryBufferMessage, IMessage, IBinaryBuffer, IHasByteArray, IPoolableObject
    {
        /// @constructor
        protected AbstractBinaryBufferMessage() : base()
        {
        }

        /// <summary>
        /// Stores the array reference and the slice bounds without copying any bytes, and leaves
        /// the byte count as it was.
        /// </summary>
        protected virtual void AssignBuffer(byte[] buffer, int startOffset, int length)
        {
            mBuffer = buffer;
            mStartOffset = startOffset;
            mAllocatedSpace = length;
        }

        protected virtual byte[] GetBuffer()
        {
            return mBuffer;
        }

        protected virtual int GetBufferOffset()
        {
            return mStartOffset;
        }

        protected virtual int GetBufferAllocatedSpace()
        {
            return mAllocatedSpace;
        }

        /// <summary>
        /// The count comes from mCount, which AssignBuffer never sets, so it reflects only what a
        /// subclass has written into it.
        /// </summary>
        protected virtual int GetBufferCount()
        {
            return mCount;
        }

        byte[] IHasByteArray.Buffer
        {
            get { return GetBuffer(); }
        }

        int IHasByteArray.StartOffset
        {
            get { return GetBufferOffset(); }
        }

        int IHasByteArray.AllocatedSpace
        {
            get { return GetBufferAllocatedSpace(); }
        }

        void IHasByteArray.AssignBuffer(byte[] buffer, int startOffset, int length)
        {
            AssignBuffer(buffer, startOffset, length);
        }

        byte[] IBinaryBufferMessage.Buffer
        {
            get { return GetBuffer(); }
        }

        int IBinaryBufferMessage.Offset
        {
            get { return GetBufferOffset(); }
        }

        int IBinaryBufferMessage.Count
        {
            get { return GetBufferCount(); }
        }
    }
}
