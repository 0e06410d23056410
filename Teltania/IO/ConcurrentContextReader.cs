/*
 * Context reader that accepts only a ConcurrentByteStream as its source.
 */
namespace Teltania.IO
{
	public class ConcurrentContextReader : ContextReader, IConcurrentContextReader
	{
		public ConcurrentContextReader ( ConcurrentByteStream source )
			: base ( source )
		{
		}
	}
}
