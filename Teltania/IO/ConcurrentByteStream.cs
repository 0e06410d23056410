namespace Teltania.IO
{
	/// <summary>
	/// Byte stream handed to a ConcurrentContextWriter and ConcurrentContextReader. It has the one
	/// position of ByteStream, so the reader sees written data after a Seek back.
	/// </summary>
	public class ConcurrentByteStream : ByteStream, IConcurrentByteStream
	{
	}
}
