namespace Teltania.IO
{
	/// <summary>
	/// A parallel byte oriented stream read/write pattern.
	/// This interface provides buffered access to data from the underlying data source.
	/// </summary>
	public interface IParallelByteStream : IByteStreamBase
	{
		/// <summary>
		/// Separate read and write positions over one buffer, so one side can write while the other
		/// reads.
		/// </summary>
		bool AutoRelease { get; set; }
		/// <summary>
		/// The read and write positions move on their own, each seeked separately.
		/// </summary>
		long PositionToRead { get; }
		long PositionToWrite { get; }
		long AvailableToRead { get; }
		long AvailableToWrite { get; }
		long Length { get; }
		bool CanSeek { get; }
		void SeekReadPosition(long offset, SeekFrom origin);
		void SeekWritePosition(long offset, SeekFrom origin);
		/// <summary>
		/// Frees bytes that have already been read, returning the count freed.
		/// </summary>
		long Release(long bytes);
	}
}
