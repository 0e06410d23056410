/*
 * Context writer that accepts only a ConcurrentByteStream as its target.
 */
namespace Teltania.IO
{
	public class ConcurrentContextWriter : ContextWriter, IConcurrentContextWriter
	{
		public ConcurrentContextWriter ( ConcurrentByteStream target )
			: base ( target )
		{
		}
	}
}
