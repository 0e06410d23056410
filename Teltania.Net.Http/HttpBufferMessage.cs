/*
 * Exposes a pooled binary message buffer to the HTTP code: the raw byte array, a settable count,
 * and a way to return the object to its pool.
 */
using System;

using Teltania.IO;
using Teltania.Net;
using Teltania.Collections;

namespace Teltania.Net.Http
{
    internal class HttpBufferMessage : AbstractBinaryBufferMessage
    {
        public int Length
        {
            get{return mCount;}
            set{mCount = value;}
        }

        public void Repool()
        {
            ((IPoolableObject)this).Repool();
        }

        public byte[] Buffer
        {
            get { return mBuffer; }
        }
        public void AssignBuffer(byte[] buffer, int startOffset, int length)
        {
            ((IHasByteArray)this).AssignBuffer(buffer, startOffset, length);
            // The count is set after the interface call, so Length then equals the assigned
            // slice's length.
            mCount = length;
        }
    }
}
