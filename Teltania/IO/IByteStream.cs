/*
 * Byte stream adding position, available count, length and seeking to IByteStreamBase.
 */
namespace Teltania.IO
{
	public interface IByteStream : IByteStreamBase
	{
		long Position { get; }
		long Available { get; }
		long Length { get; }
		bool CanSeek { get; }
		void Seek(long offset, SeekFrom origin);
	}
}
