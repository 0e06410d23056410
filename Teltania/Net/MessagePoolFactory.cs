using Teltania.IO;

namespace Teltania.Net
{
    /// <summary>
    /// The pool messages are tracked by unless the pool that hands them out says otherwise.
    /// </summary>
    public static class MessagePoolFactory
    {
        private static IBinaryBufferPool sDefault = new BinaryBufferPool<Message>();

        public static IBinaryBufferPool Default
        {
            get { return sDefault; }
        }
    }
}
