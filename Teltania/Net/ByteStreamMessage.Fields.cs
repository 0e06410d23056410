/*
 * Fields linking a message to a pooled byte stream, a writer and a reader.
 */
using Teltania.IO;

namespace Teltania.Net
{
    public partial class ByteStreamMessage
    {
        private PooledByteStream _stream;
        private IContextWriter _writer;
        private IContextReader _reader;
    }
}
