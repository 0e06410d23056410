/*
 * Reader whose IContextReader members forward to mTarget cast to IByteStream. Seeking, position,
 * length and available bytes are therefore those of that stream.
 */
namespace Teltania.IO
{
	public class ContextReader : ContextReaderBase, IContextReader
	{
		public ContextReader ( IByteStream source )
			: base ( source )
		{
		}

		#region IContextReader Members

		bool IContextReader.CanSeek { get { return ( (IByteStream) mTarget ).CanSeek; } }
		void IContextReader.Seek ( long offset, SeekFrom origin ) { ( (IByteStream) mTarget ).Seek ( offset, origin ); }

		long IContextReader.Available { get { return ( (IByteStream) mTarget ).Available; } }
		long IContextReader.Length { get { return ( (IByteStream) mTarget ).Length; } }
		long IContextReader.Position { get { return ( (IByteStream) mTarget ).Position; } }
		#endregion
	}
}
