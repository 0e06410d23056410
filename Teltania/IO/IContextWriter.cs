/*
 * Typed writer adding seeking, position, length and available count to IContextWriterBase.
 */
namespace Teltania.IO
{
	public interface IContextWriter : IContextWriterBase
	{
		bool CanSeek { get; }
		void Seek(long offset, SeekFrom origin);
		long Available { get; }
		long Length { get; }
		long Position { get; }
	}
}
