/*
 * Message whose bytes live in a pooled byte stream. The buffer accessors read from the stream
 * rather than from the base fields, and a lazily created reader and writer both wrap that same
 * stream.
 */
using Teltania.IO;

namespace Teltania.Net
{
    public partial class ByteStreamMessage : AbstractBinaryBufferMessage, IByteStreamMessage, IMessage
    {
        /// @constructor
        public ByteStreamMessage() : base()
        {
            _stream = new PooledByteStream();
        }

        /// <summary>
        /// Points the base fields and the stream at the same slice, so both views start out
        /// consistent.
        /// </summary>
        protected override void AssignBuffer(byte[] buffer, int startOffset, int length)
        {
            base.AssignBuffer(buffer, startOffset, length);
            _stream.AssignBuffer(buffer, startOffset, length);
        }

        /// <summary>
        /// The stream is wiped before the base hands the message back to its pool, so a reused
        /// message starts empty.
        /// </summary>
        protected override void OnRepool()
        {
            _stream.WipeOut();
            base.OnRepool();
        }

        /// <summary>
        /// The buffer, offset and allocated space reported here are whatever the stream currently
        /// holds, not the values stored by AssignBuffer.
        /// </summary>
        protected override byte[] GetBuffer()
        {
            return _stream.GetMyBuffer().Buffer;
        }

        protected override int GetBufferOffset()
        {
            return _stream.GetMyBuffer().StartOffset;
        }

        protected override int GetBufferAllocatedSpace()
        {
            return _stream.GetMyBuffer().AllocatedSpace;
        }

        protected override int GetBufferCount()
        {
            return (int)_stream.Length;
        }

        public IByteStream Stream
        {
            get { return _stream; }
        }

        public IContextWriter Writer
        {
            get
            {
                // The writer is created on first access and then reused; the reader below follows
                // the same pattern over the same stream.
                if (_writer == null)
                {
                    _writer = new ContextWriter(_stream);
                }
                return _writer;
            }
        }

        public IContextReader Reader
        {
            get
            {
                if (_reader == null)
                {
                    _reader = new ContextReader(_stream);
                }
                return _reader;
            }
        }
    }
}
