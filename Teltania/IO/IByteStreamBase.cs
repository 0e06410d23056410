namespace Teltania.IO
{
    /// <summary>
    /// A low level byte oriented stream peek/read/write pattern.
    /// This interface provides buffered access to data from the underlying data source.
    /// </summary>
    public interface IByteStreamBase
	{
		/// <summary>
		/// True while there is still data to read.
		/// </summary>
		bool HasMore { get; }
		/// <summary>
		/// Returns the number of bytes actually read, which can be less than count.
		/// </summary>
		int Read(byte[] buffer, int offset, int count);
		/// <summary>
		/// Reads only if count bytes are there; the bool tells whether it did.
		/// </summary>
		bool ReadIfAvailable(byte[] buffer, int offset, int count);
		/// <summary>
		/// Like Read, but leaves the position unchanged.
		/// </summary>
		int Peek(byte[] buffer, int offset, int count);
		/// <summary>
		/// Like ReadIfAvailable, but leaves the position unchanged.
		/// </summary>
		bool PeekIfAvailable(byte[] buffer, int offset, int count);
		/// <summary>
		/// Returns an int so that the end of the data can be told apart from a byte value.
		/// </summary>
		int ReadByte();
        int PeekByte();
        void Write(byte[] buffer, int offset, int count);
		void Flush();
	}
}
