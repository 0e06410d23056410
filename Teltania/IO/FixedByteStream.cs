using System;

namespace Teltania.IO
{
	/// <summary>
	/// Byte stream over a caller's array: reads and writes go into that array, which never grows.
	/// </summary>
	public class FixedByteStream : ByteStream
	{
		public FixedByteStream ( byte[] buffer )
		{
			AssignBuffer ( buffer, 0, buffer.Length );
		}

		protected override void OnAllocateBuffer ( int size, out byte[] buffer, out int offset, out int remaining )
		{
			throw new NotSupportedException ( "A fixed byte stream cannot grow" );
		}
	}
}
