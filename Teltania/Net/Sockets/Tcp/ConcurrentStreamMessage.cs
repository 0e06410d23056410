/*
 * Bundles one concurrent byte stream with a context writer and a context reader, and both are
 * built over that same stream instance. Stream, Reader and Writer return these three objects.
 */
using Teltania.IO;
using Teltania.Net;

#region Tcp

internal sealed class ConcurrentStreamMessage : Teltania.Net.AbstractMessage, IConcurrentByteStreamMessage
{
    private ConcurrentByteStream byteStream;
    private IConcurrentContextWriter contextWriter;
    private IConcurrentContextReader contextReader;

    public ConcurrentStreamMessage()
        : base()
    {
        // The stream is created first because the writer and reader constructors both take it.
        // Nothing else assigns these fields, so each property returns the same object for the life
        // of the message.
        this.byteStream = new ConcurrentByteStream();
        this.contextWriter = new ConcurrentContextWriter(this.byteStream);
        this.contextReader = new ConcurrentContextReader(this.byteStream);
    }

    public IConcurrentByteStream Stream
    {
        get
        {
            return this.byteStream;
        }
    }

    public IConcurrentContextReader Reader
    {
        get
        {
            return this.contextReader;
        }
    }

    public IConcurrentContextWriter Writer
    {
        get
        {
            return this.contextWriter;
        }
    }
}

#endregion
