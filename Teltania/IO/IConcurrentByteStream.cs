namespace Teltania.IO
{
	/// <summary>
	/// Byte stream shared by a concurrent reader and writer.
	/// </summary>
	public interface IConcurrentByteStream : IByteStream
	{
	}
}
