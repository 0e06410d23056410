using System;
using System.Text;

namespace Teltania.IO
{
	/// <summary>
	/// Base for the binary writers, the counterpart of ContextReaderBase: each value is laid out the
	/// way the reader's matching call reads it. The scratch buffer is shared between calls, so one
	/// instance must not be used from two threads at once.
	/// </summary>
	public abstract class ContextWriterBase : IContextWriterBase
	{
		#region Writer fields

		private byte[] writerBuffer1 = new byte[16];
		private char[] _charBuffer1 = new char[1];

		protected IByteStreamBase mTarget;

		protected StringMode mDefaultStringMode;
		protected NumberMode mDefaultNumberMode;
		protected ArrayLengthMode mDefaultArrayLengthMode = ArrayLengthMode.FourByte;
		protected Encoding mDefaultEncoding = Encoding.UTF8;

		#endregion

		protected ContextWriterBase ( IByteStreamBase target )
		{
			mTarget = target;
		}

		#region ContextWriter

		public void Write ( Int16 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( Int16 value, NumberMode mode )
		{
			WriteNumber ( (ulong) value, 2, mode );
		}

		public void Write ( UInt16 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( UInt16 value, NumberMode mode )
		{
			WriteNumber ( value, 2, mode );
		}

		public void Write ( Int32 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( Int32 value, NumberMode mode )
		{
			WriteNumber ( (ulong) value, 4, mode );
		}

		public void Write ( UInt32 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( UInt32 value, NumberMode mode )
		{
			WriteNumber ( value, 4, mode );
		}

		public void Write ( Int64 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( Int64 value, NumberMode mode )
		{
			WriteNumber ( (ulong) value, 8, mode );
		}

		public void Write ( UInt64 value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( UInt64 value, NumberMode mode )
		{
			WriteNumber ( value, 8, mode );
		}

		public void Write ( Guid value )
		{
			Write ( value, mDefaultNumberMode );
		}
		/// <summary>
		/// Big-endian reverses all sixteen bytes of ToByteArray, as the reader expects.
		/// </summary>
		public virtual void Write ( Guid value, NumberMode mode )
		{
			Buffer.BlockCopy ( value.ToByteArray ( ), 0, writerBuffer1, 0, 16 );
			WriteOrdered ( 16, mode );
		}

		public void Write ( double value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( double value, NumberMode mode )
		{
			Buffer.BlockCopy ( BitConverter.GetBytes ( value ), 0, writerBuffer1, 0, 8 );
			WriteOrdered ( 8, mode );
		}

		public void Write ( float value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( float value, NumberMode mode )
		{
			Buffer.BlockCopy ( BitConverter.GetBytes ( value ), 0, writerBuffer1, 0, 4 );
			WriteOrdered ( 4, mode );
		}

		public void Write ( decimal value )
		{
			Write ( value, mDefaultNumberMode );
		}
		/// <summary>
		/// The four ints lo, mid, hi and flags, each little-endian; big-endian reverses the whole 16
		/// bytes.
		/// </summary>
		public virtual void Write ( decimal value, NumberMode mode )
		{
			Buffer.BlockCopy ( decimal.GetBits ( value ), 0, writerBuffer1, 0, 16 );
			WriteOrdered ( 16, mode );
		}

		public void Write ( DateTime value )
		{
			Write ( value, mDefaultNumberMode );
		}
		/// <summary>
		/// Only the ticks are written; the Kind is lost.
		/// </summary>
		public virtual void Write ( DateTime value, NumberMode mode )
		{
			WriteNumber ( (ulong) value.Ticks, 8, mode );
		}

		public virtual void Write ( bool value )
		{
			writerBuffer1[0] = (byte) ( value ? 1 : 0 );
			mTarget.Write ( writerBuffer1, 0, 1 );
		}

		public void Write ( byte value )
		{
			Write ( value, mDefaultNumberMode );
		}
		public virtual void Write ( byte value, NumberMode mode )
		{
			WriteNumber ( value, 1, mode );
		}

		public void Write ( byte[] value )
		{
			Write ( value, 0, value.Length, mDefaultArrayLengthMode );
		}
		public virtual void Write ( byte[] value, int offset, int count, ArrayLengthMode mode )
		{
			WriteLength ( count, mode );
			mTarget.Write ( value, offset, count );
		}

		public void WriteBytes ( byte[] value )
		{
			mTarget.Write ( value, 0, value.Length );
		}
		public virtual void WriteBytes ( byte[] value, int offset, int count )
		{
			mTarget.Write ( value, offset, count );
		}

		/// <summary>
		/// The char's bytes in the default encoding, with no prefix, as ReadChar reads them.
		/// </summary>
		public virtual void Write ( char value )
		{
			_charBuffer1[0] = value;
			WriteBytes ( mDefaultEncoding.GetBytes ( _charBuffer1, 0, 1 ) );
		}

		public void Write ( char[] value )
		{
			Write ( value, 0, value.Length, mDefaultArrayLengthMode, mDefaultEncoding );
		}
		/// <summary>
		/// The prefix holds the length in bytes, as ReadCharArray reads it.
		/// </summary>
		public virtual void Write ( char[] value, int startIndex, int count, ArrayLengthMode mode = ArrayLengthMode.Default, Encoding encode = null )
		{
			byte[] data = ( encode ?? mDefaultEncoding ).GetBytes ( value, startIndex, count );
			Write ( data, 0, data.Length, mode );
		}

		public void Write ( string value )
		{
			Write ( value, mDefaultStringMode, mDefaultEncoding );
		}
		public void Write ( string value, StringMode mode )
		{
			Write ( value, mode, mDefaultEncoding );
		}
		/// <summary>
		/// LengthFirst takes its prefix from mDefaultArrayLengthMode, as the reader does.
		/// </summary>
		public virtual void Write ( string value, StringMode mode, Encoding encode )
		{
			byte[] data = ( encode ?? mDefaultEncoding ).GetBytes ( value );

			switch ( mode )
			{
				case StringMode.LengthFirst:
					Write ( data, 0, data.Length, mDefaultArrayLengthMode );
					break;
				case StringMode.NullTerminated:
					WriteBytes ( data );
					WriteNumber ( 0, 1, NumberMode.LittleEndian );
					break;
				case StringMode.LineFeed:
					WriteBytes ( data );
					WriteNumber ( 0x0A, 1, NumberMode.LittleEndian );
					break;
				case StringMode.Exact:
					WriteBytes ( data );
					break;

				default:
					throw new NotSupportedException ( );
			}
		}

		/// <summary>
		/// The text in the default encoding followed by CR LF, whatever the platform's new line.
		/// </summary>
		public virtual void WriteLine ( string value )
		{
			Write ( value + "\r\n", StringMode.Exact, mDefaultEncoding );
		}

		public virtual void Flush ( )
		{
			mTarget.Flush ( );
		}

		#endregion

		#region Helpers

		// Writes the low size bytes of value in the mode's byte order.
		private void WriteNumber ( ulong value, int size, NumberMode mode )
		{
			for ( int i = 0; i < size; i++ )
			{
				writerBuffer1[i] = (byte) ( value >> ( 8 * i ) );
			}
			WriteOrdered ( size, mode );
		}

		// The first size bytes of writerBuffer1 hold the value little-endian; big-endian reverses
		// them as one unit. Compact and SimpleText are not read by the reader either.
		private void WriteOrdered ( int size, NumberMode mode )
		{
			switch ( mode )
			{
				case NumberMode.LittleEndian:
					break;

				case NumberMode.BigEndian:
					Array.Reverse ( writerBuffer1, 0, size );
					break;

				default:
					throw new NotSupportedException ( );
			}

			mTarget.Write ( writerBuffer1, 0, size );
		}

		// The length prefix is always little-endian. Default means the writer's default mode and
		// None writes nothing.
		private void WriteLength ( int length, ArrayLengthMode mode )
		{
			if ( mode == ArrayLengthMode.Default )
			{
				mode = mDefaultArrayLengthMode;
			}

			switch ( mode )
			{
				case ArrayLengthMode.None:
					return;
				case ArrayLengthMode.OneByte:
				case ArrayLengthMode.TwoByte:
					int size = ( mode == ArrayLengthMode.OneByte ) ? 1 : 2;
					if ( length >> ( 8 * size ) != 0 )
					{
						throw new ArgumentOutOfRangeException ( "length" );
					}
					WriteNumber ( (ulong) length, size, NumberMode.LittleEndian );
					break;
				case ArrayLengthMode.FourByte:
					WriteNumber ( (ulong) length, 4, NumberMode.LittleEndian );
					break;

				default:
					throw new NotSupportedException ( );
			}
		}

		#endregion
	}
}
