/*
 * Decodes typed values from the byte stream in mTarget. These are fixed-size numbers, Guids,
 * decimals and dates in little- or big-endian order, length-prefixed byte and char arrays, and
 * strings ended by a length prefix, a NUL, a line feed, a chosen byte or end of stream. Each
 * fixed-size read pulls its bytes into readerBuffer1 and assembles them, and the parameterless
 * overloads forward the mDefault* settings. Variable-length reads collect bytes in readerBuffer1
 * or _workBuffer, which grow and stay grown, then decode them with the given Encoding. Initialize
 * prepares the buffers and byte-order-mark detection that ReadBuffer and ReadCore use. ReadChar,
 * PeekChar and ReadChars decode one byte at a time and seek back after a peek.
 */
using System;
using System.Text;

namespace Teltania.IO
{
	public abstract class ContextReaderBase : ICharReader, IContextReaderBase
	{
		#region Reader fields

		/// <summary>
		/// readerBuffer1 receives the raw bytes of every fixed-size read and of ReadLength, and
		/// readerBuffer2 holds bytes reordered for the Guid, double and float conversions. Both
		/// start at 16 bytes, the largest fixed read. ReadCharArray and the read-to-end and
		/// read-until methods can replace readerBuffer1 with a longer array, and that array stays
		/// in the field.
		/// </summary>
		private byte[] readerBuffer1 = new byte[16], readerBuffer2 = new byte[16];
		/// <summary>
		/// Growable buffer shared by the length-first, line-feed and NUL-terminated string readers
		/// and by ReadCharBuffer. It is null until first needed, and each use overwrites what the
		/// previous one left.
		/// </summary>
		private byte[] _workBuffer;
		private char[] _charBuffer1 = new char[1];
		/// <summary>
		/// Holds the four 32-bit parts handed to the decimal(int[]) constructor.
		/// </summary>
		private int[] _i32Buffer1 = new int[4];

		protected IByteStreamBase mTarget;

		protected StringMode mDefaultStringMode;
		protected NumberMode mDefaultNumberMode;
		protected ArrayLengthMode mDefaultArrayLengthMode = ArrayLengthMode.FourByte;
		protected Encoding mDefaultEncoding = Encoding.UTF8;

		#endregion
		#region Charreader fields

		private byte[] _byteBuffer;
		/// <summary>
		/// The static buffers act as a pool of one array each. Initialize takes them under
		/// staticByteBufferLock and sets the static field to null, so two readers never get the
		/// same array from here.
		/// </summary>
		private static byte[] _staticByteBuffer;

		private char[] _characterBuffer;
		private static char[] _staticCharacterBuffer;

		private Encoding _encoding;
		private Decoder _decoder;

		private StringBuilder _stringBuilder;

		private int _charLen;
		private int _charPos;
		private int _maxBytes;
		/// <summary>
		/// Bit value 1 asks CheckPreamble to detect another encoding's byte order mark, and bit
		/// value 2 asks it to skip the configured encoding's own preamble. ReadCore sets it to zero
		/// once the first buffer has been checked.
		/// </summary>
		private int preamblecheck;

		/// <summary>
		/// Set by ReadCore when the stream returned fewer bytes than _maxBytes.
		/// </summary>
		private bool _isBlocked;
		private bool _checkPreamble;

		private static object staticByteBufferLock = new object();

		#endregion

		protected ContextReaderBase ( )
		{
		}

		protected ContextReaderBase ( IByteStreamBase target )
			: this ()
		{
			mTarget = target;
		}

		#region IContextReaderBase

		/// <summary>
		/// Forwards to the byte stream's HasMore.
		/// </summary>
		bool IContextReaderBase.HasMore { get { return mTarget.HasMore; } }

		#endregion

		#region ContextReader

		public Int16 ReadInt16 ( )
		{
			return ReadInt16 ( mDefaultNumberMode );
		}
		/// <summary>
		/// Reads two bytes. With LittleEndian the first byte is the low one, so 34 12 gives 0x1234
		/// = 4660; BigEndian takes the first byte as high, so 12 34 gives the same value. The cast
		/// to short keeps the bit pattern, so FF FF gives -1. Compact, SimpleText and any other
		/// mode throw NotSupportedException, but only after the two bytes have been consumed.
		/// </summary>
		public virtual Int16 ReadInt16 ( NumberMode mode )
		{
			Int16 result = 0;

			mTarget.Read ( readerBuffer1, 0, 2 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = (short) ( readerBuffer1[0] | ( readerBuffer1[1] << 8 ) );
					break;

				case NumberMode.BigEndian:
					result = (short) ( readerBuffer1[1] | ( readerBuffer1[0] << 8 ) );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public UInt16 ReadUInt16 ( )
		{
			return ReadUInt16 ( mDefaultNumberMode );
		}
		/// <summary>
		/// Same layout as ReadInt16 but unsigned, so FF FF gives 65535.
		/// </summary>
		public virtual UInt16 ReadUInt16 ( NumberMode mode )
		{
			UInt16 result = 0;

			mTarget.Read ( readerBuffer1, 0, 2 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = (UInt16) ( readerBuffer1[0] | ( readerBuffer1[1] << 8 ) );
					break;

				case NumberMode.BigEndian:
					result = (UInt16) ( readerBuffer1[1] | ( readerBuffer1[0] << 8 ) );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public Int32 ReadInt32 ( )
		{
			return ReadInt32 ( mDefaultNumberMode );
		}
		/// <summary>
		/// The shift by 24 puts the top byte in the sign bit, so 00 00 00 80 little-endian gives
		/// int.MinValue. Big-endian 00 00 01 02 gives 258.
		/// </summary>
		public virtual Int32 ReadInt32 ( NumberMode mode )
		{
			Int32 result = 0;

			mTarget.Read ( readerBuffer1, 0, 4 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = readerBuffer1[0] | ( readerBuffer1[1] << 8 ) | ( readerBuffer1[2] << 16 ) | ( readerBuffer1[3] << 24 );
					break;

				case NumberMode.BigEndian:
					result = readerBuffer1[3] | ( readerBuffer1[2] << 8 ) | ( readerBuffer1[1] << 16 ) | ( readerBuffer1[0] << 24 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public UInt32 ReadUInt32 ( )
		{
			return ReadUInt32 ( mDefaultNumberMode );
		}
		/// <summary>
		/// Each byte is cast to uint before shifting so the whole value stays unsigned: FF FF FF FF
		/// gives 4294967295.
		/// </summary>
		public virtual UInt32 ReadUInt32 ( NumberMode mode )
		{
			UInt32 result = 0;

			mTarget.Read ( readerBuffer1, 0, 4 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = (uint) readerBuffer1[0] | ( (uint) readerBuffer1[1] << 8 ) | ( (uint) readerBuffer1[2] << 16 ) | ( (uint) readerBuffer1[3] << 24 );
					break;

				case NumberMode.BigEndian:
					result = (uint) readerBuffer1[3] | ( (uint) readerBuffer1[2] << 8 ) | ( (uint) readerBuffer1[1] << 16 ) | ( (uint) readerBuffer1[0] << 24 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public Int64 ReadInt64 ( )
		{
			return ReadInt64 ( mDefaultNumberMode );
		}
		/// <summary>
		/// larger holds the low 32 bits and smaller the high 32 bits in both modes. Little-endian
		/// takes them from bytes 0-3 and 4-7, and big-endian from bytes 7-4 and 3-0. Because larger
		/// is a uint, widening it adds no sign bits, so little-endian FF FF FF FF 00 00 00 00 gives
		/// 4294967295, not -1.
		/// </summary>
		public virtual Int64 ReadInt64 ( NumberMode mode )
		{
			Int64 result = 0;

			mTarget.Read ( readerBuffer1, 0, 8 );

			uint larger, smaller;

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					larger = (uint) readerBuffer1[0] | ( (uint) readerBuffer1[1] << 8 ) | ( (uint) readerBuffer1[2] << 16 ) | ( (uint) readerBuffer1[3] << 24 );
					smaller = (uint) readerBuffer1[4] | ( (uint) readerBuffer1[5] << 8 ) | ( (uint) readerBuffer1[6] << 16 ) | ( (uint) readerBuffer1[7] << 24 );

					result = larger | ( ( (Int64) smaller ) << 32 );
					break;

				case NumberMode.BigEndian:
					larger = (uint) readerBuffer1[7] | ( (uint) readerBuffer1[6] << 8 ) | ( (uint) readerBuffer1[5] << 16 ) | ( (uint) readerBuffer1[4] << 24 );
					smaller = (uint) readerBuffer1[3] | ( (uint) readerBuffer1[2] << 8 ) | ( (uint) readerBuffer1[1] << 16 ) | ( (uint) readerBuffer1[0] << 24 );

					result = larger | ( ( (Int64) smaller ) << 32 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public UInt64 ReadUInt64 ( )
		{
			return ReadUInt64 ( mDefaultNumberMode );
		}
		/// <summary>
		/// Same assembly as ReadInt64, with the result kept unsigned.
		/// </summary>
		public virtual UInt64 ReadUInt64 ( NumberMode mode )
		{
			UInt64 result = 0;

			mTarget.Read ( readerBuffer1, 0, 8 );

			uint larger, smaller;

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					larger = (uint) readerBuffer1[0] | ( (uint) readerBuffer1[1] << 8 ) | ( (uint) readerBuffer1[2] << 16 ) | ( (uint) readerBuffer1[3] << 24 );
					smaller = (uint) readerBuffer1[4] | ( (uint) readerBuffer1[5] << 8 ) | ( (uint) readerBuffer1[6] << 16 ) | ( (uint) readerBuffer1[7] << 24 );

					result = larger | ( ( (UInt64) smaller ) << 32 );
					break;

				case NumberMode.BigEndian:
					larger = (uint) readerBuffer1[7] | ( (uint) readerBuffer1[6] << 8 ) | ( (uint) readerBuffer1[5] << 16 ) | ( (uint) readerBuffer1[4] << 24 );
					smaller = (uint) readerBuffer1[3] | ( (uint) readerBuffer1[2] << 8 ) | ( (uint) readerBuffer1[1] << 16 ) | ( (uint) readerBuffer1[0] << 24 );

					result = larger | ( ( (UInt64) smaller ) << 32 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public Guid ReadGuid ( )
		{
			return ReadGuid ( mDefaultNumberMode );
		}
		/// <summary>
		/// The big-endian branch reverses the whole 16-byte block, so input byte 15 becomes byte 0
		/// of the array given to Guid(byte[]). It does not swap the Guid's fields one by one.
		/// </summary>
		public virtual Guid ReadGuid ( NumberMode mode )
		{
			Guid result = Guid.Empty;

			mTarget.Read ( readerBuffer1, 0, 16 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					// The Guid(byte[]) constructor needs exactly 16 bytes, and ReadCharArray or a
					// read to the end may have replaced readerBuffer1 with a longer array.
					Buffer.BlockCopy ( readerBuffer1, 0, readerBuffer2, 0, 16 );
					result = new Guid ( readerBuffer2 );
					break;

				case NumberMode.BigEndian:

					readerBuffer2[0] = readerBuffer1[15];
					readerBuffer2[1] = readerBuffer1[14];
					readerBuffer2[2] = readerBuffer1[13];
					readerBuffer2[3] = readerBuffer1[12];
					readerBuffer2[4] = readerBuffer1[11];
					readerBuffer2[5] = readerBuffer1[10];
					readerBuffer2[6] = readerBuffer1[9];
					readerBuffer2[7] = readerBuffer1[8];
					readerBuffer2[8] = readerBuffer1[7];
					readerBuffer2[9] = readerBuffer1[6];
					readerBuffer2[10] = readerBuffer1[5];
					readerBuffer2[11] = readerBuffer1[4];
					readerBuffer2[12] = readerBuffer1[3];
					readerBuffer2[13] = readerBuffer1[2];
					readerBuffer2[14] = readerBuffer1[1];
					readerBuffer2[15] = readerBuffer1[0];

					result = new Guid ( readerBuffer2 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public double ReadDouble ( )
		{
			return ReadDouble ( mDefaultNumberMode );
		}
		public virtual double ReadDouble ( NumberMode mode )
		{
			double result = 0.0d;

			mTarget.Read ( readerBuffer1, 0, 8 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = BitConverter.ToDouble ( readerBuffer1, 0 );
					break;

				case NumberMode.BigEndian:

					readerBuffer2[0] = readerBuffer1[7];
					readerBuffer2[1] = readerBuffer1[6];
					readerBuffer2[2] = readerBuffer1[5];
					readerBuffer2[3] = readerBuffer1[4];
					readerBuffer2[4] = readerBuffer1[3];
					readerBuffer2[5] = readerBuffer1[2];
					readerBuffer2[6] = readerBuffer1[1];
					readerBuffer2[7] = readerBuffer1[0];

					result = BitConverter.ToDouble ( readerBuffer2, 0 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public float ReadSingle ( )
		{
			return ReadSingle ( mDefaultNumberMode );
		}
		/// <summary>
		/// Same as ReadDouble, with 4 bytes and BitConverter.ToSingle.
		/// </summary>
		public virtual float ReadSingle ( NumberMode mode )
		{
			float result = 0.0f;

			mTarget.Read ( readerBuffer1, 0, 4 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = BitConverter.ToSingle ( readerBuffer1, 0 );
					break;

				case NumberMode.BigEndian:

					readerBuffer2[0] = readerBuffer1[3];
					readerBuffer2[1] = readerBuffer1[2];
					readerBuffer2[2] = readerBuffer1[1];
					readerBuffer2[3] = readerBuffer1[0];

					result = BitConverter.ToSingle ( readerBuffer2, 0 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public decimal ReadDecimal ( )
		{
			return ReadDecimal ( mDefaultNumberMode );
		}
		/// <summary>
		/// Splits 16 bytes into the lo, mid, hi and flags ints that decimal(int[]) takes, in that
		/// order. Big-endian reverses the whole block, so the flags word comes first in the data.
		/// The constructor throws ArgumentException when the flags int holds bits other than the
		/// sign and a scale of 0 to 28.
		/// </summary>
		public virtual decimal ReadDecimal ( NumberMode mode )
		{
			decimal result = new decimal ( 0 );

			mTarget.Read ( readerBuffer1, 0, 16 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:

					_i32Buffer1[0] = readerBuffer1[0] | ( readerBuffer1[1] << 8 ) | ( readerBuffer1[2] << 16 ) | ( readerBuffer1[3] << 24 );
					_i32Buffer1[1] = readerBuffer1[4] | ( readerBuffer1[5] << 8 ) | ( readerBuffer1[6] << 16 ) | ( readerBuffer1[7] << 24 );
					_i32Buffer1[2] = readerBuffer1[8] | ( readerBuffer1[9] << 8 ) | ( readerBuffer1[10] << 16 ) | ( readerBuffer1[11] << 24 );
					_i32Buffer1[3] = readerBuffer1[12] | ( readerBuffer1[13] << 8 ) | ( readerBuffer1[14] << 16 ) | ( readerBuffer1[15] << 24 );

					result = new decimal ( _i32Buffer1 );
					break;

				case NumberMode.BigEndian:

					_i32Buffer1[0] = readerBuffer1[15] | ( readerBuffer1[14] << 8 ) | ( readerBuffer1[13] << 16 ) | ( readerBuffer1[12] << 24 );
					_i32Buffer1[1] = readerBuffer1[11] | ( readerBuffer1[10] << 8 ) | ( readerBuffer1[9] << 16 ) | ( readerBuffer1[8] << 24 );
					_i32Buffer1[2] = readerBuffer1[7] | ( readerBuffer1[6] << 8 ) | ( readerBuffer1[5] << 16 ) | ( readerBuffer1[4] << 24 );
					_i32Buffer1[3] = readerBuffer1[3] | ( readerBuffer1[2] << 8 ) | ( readerBuffer1[1] << 16 ) | ( readerBuffer1[0] << 24 );

					result = new decimal ( _i32Buffer1 );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public DateTime ReadDateTime ( )
		{
			return ReadDateTime ( mDefaultNumberMode );
		}
		/// <summary>
		/// The 8 bytes are a tick count, assembled as in ReadInt64. The DateTime comes back with
		/// Kind Unspecified, and ticks outside DateTime's range make the constructor throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public virtual DateTime ReadDateTime ( NumberMode mode )
		{
			DateTime result = DateTime.MinValue;

			mTarget.Read ( readerBuffer1, 0, 8 );

			uint larger, smaller;

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					larger = (uint) readerBuffer1[0] | ( (uint) readerBuffer1[1] << 8 ) | ( (uint) readerBuffer1[2] << 16 ) | ( (uint) readerBuffer1[3] << 24 );
					smaller = (uint) readerBuffer1[4] | ( (uint) readerBuffer1[5] << 8 ) | ( (uint) readerBuffer1[6] << 16 ) | ( (uint) readerBuffer1[7] << 24 );

					result = new DateTime ( larger | ( ( (long) smaller ) << 32 ) );
					break;

				case NumberMode.BigEndian:
					larger = (uint) readerBuffer1[7] | ( (uint) readerBuffer1[6] << 8 ) | ( (uint) readerBuffer1[5] << 16 ) | ( (uint) readerBuffer1[4] << 24 );
					smaller = (uint) readerBuffer1[3] | ( (uint) readerBuffer1[2] << 8 ) | ( (uint) readerBuffer1[1] << 16 ) | ( (uint) readerBuffer1[0] << 24 );

					result = new DateTime ( larger | ( ( (long) smaller ) << 32 ) );
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		/// <summary>
		/// Only the byte value 1 is true; 0, 2 and every other value read as false. No number mode
		/// applies.
		/// </summary>
		public virtual bool ReadBoolean ( )
		{
			bool result = false;

			mTarget.Read ( readerBuffer1, 0, 1 );

			result = readerBuffer1[0] == 1;

			return result;
		}

		public byte ReadByte ( )
		{
			return ReadByte ( mDefaultNumberMode );
		}
		/// <summary>
		/// A single byte has no byte order, so both endian modes return it unchanged. The other
		/// modes still throw after consuming the byte.
		/// </summary>
		public virtual byte ReadByte ( NumberMode mode )
		{
			byte result = 0;

			mTarget.Read ( readerBuffer1, 0, 1 );

			switch ( mode )
			{
				case NumberMode.LittleEndian:
					result = readerBuffer1[0];
					break;

				case NumberMode.BigEndian:
					result = readerBuffer1[0];
					break;

				case NumberMode.Compact:
					throw new NotSupportedException ( );

				case NumberMode.SimpleText:
					throw new NotSupportedException ( );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		public byte[] ReadByteArray ( )
		{
			return ReadByteArray ( mDefaultArrayLengthMode );
		}
		/// <summary>
		/// ReadBlock is given no buffer, so the result is a new array exactly as long as the prefix
		/// says, and empty for a zero prefix.
		/// </summary>
		public virtual byte[] ReadByteArray ( ArrayLengthMode mode )
		{
			int length = ReadLength ( mode );

			byte[] result = ReadBlock ( null, length );

			return result;
		}
		/// <summary>
		/// Forwards to the stream and returns the count its Read reports.
		/// </summary>
		public virtual int ReadBytes ( byte[] buffer, int startIdx, int count )
		{
			return mTarget.Read ( buffer, startIdx, count );
		}

		public char[] ReadCharArray ( )
		{
			return ReadCharArray ( mDefaultArrayLengthMode, mDefaultEncoding );
		}
		/// <summary>
		/// The prefix counts bytes, not characters: with UTF-8, a prefix of 3 followed by 61 C3 A9
		/// yields two chars, 'a' and 'é'. The bytes land in readerBuffer1, which ReadBlock may
		/// replace with a longer array that stays in the field.
		/// </summary>
		public char[] ReadCharArray ( ArrayLengthMode mode, Encoding encode )
		{
			char[] charData;
			// Length of the character array in bytes
			int length = ReadLength ( mode );

			if ( length > 0 )
			{
				readerBuffer1 = ReadBlock ( readerBuffer1, length );

				charData = encode.GetChars ( readerBuffer1, 0, length );
			}
			else
			{
				charData = new char[0];
			}

			return charData;
		}

		public string ReadString ( )
		{
			return ReadString ( mDefaultStringMode, mDefaultEncoding );
		}
		public string ReadString ( StringMode mode )
		{
			return ReadString ( mode, mDefaultEncoding );
		}
		/// <summary>
		/// LengthFirst reads its prefix in mDefaultArrayLengthMode. Exact is rejected because
		/// nothing in the data marks where such a string ends.
		/// </summary>
		public virtual string ReadString ( StringMode mode, Encoding encode )
		{
			string result;

			switch ( mode )
			{
				case StringMode.LengthFirst:
					result = ReadString ( mDefaultArrayLengthMode, encode );
					break;
				case StringMode.NullTerminated:
					result = ReadNullTerminatedString ( encode );
					break;
				case StringMode.LineFeed:
					result = ReadLineFeedString ( encode );
					break;
				case StringMode.Exact:
					throw new ArgumentException ( "Cannot read an exact string - it would be unknown length" );

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		/// <summary>
		/// A null encoding falls back to mDefaultEncoding, here and in the read-to-end and
		/// read-until methods.
		/// </summary>
		string IContextReaderBase.ReadLine ( Encoding encode )
		{
			return ReadLineFeedString ( ( encode != null ) ? encode : mDefaultEncoding );
		}

		char[] IContextReaderBase.ReadLineAsChar ( System.Text.Encoding encode )
		{
			return ReadLineFeedCharArray ( ( encode != null ) ? encode : mDefaultEncoding );
		}
		/// <summary>
		/// Stores every byte into readerBuffer1 until ReadByte returns -1, doubling the array
		/// whenever it is full (16, 32, 64, ... from its starting size). It decodes the first
		/// length bytes once at the end, and an empty stream gives String.Empty.
		/// </summary>
		string IContextReaderBase.ReadToEndAsString ( Encoding encode )
		{
			if ( encode == null )
			{
				encode = mDefaultEncoding;
			}

			string result;

			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				// The buffer isn't long enough, so make it longer before we add the character to it
				if ( readerBuffer1 == null )
				{
					readerBuffer1 = new byte[255];
				}
				else if ( readerBuffer1.Length < length + 1 )
				{
					var tmpBuffer = new byte[readerBuffer1.Length * 2];

					Buffer.BlockCopy ( readerBuffer1, 0, tmpBuffer, 0, readerBuffer1.Length );

					readerBuffer1 = tmpBuffer;
				}

				readerBuffer1[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetString ( readerBuffer1, 0, length );
			}
			else
			{
				result = String.Empty;
			}

			return result;
		}
		/// <summary>
		/// Same loop as ReadToEndAsString, decoded with GetChars; an empty stream gives an empty
		/// array.
		/// </summary>
		char[] IContextReaderBase.ReadToEndAsChars ( Encoding encode )
		{
			if ( encode == null )
			{
				encode = mDefaultEncoding;
			}

			char[] result;

			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				// The buffer isn't long enough, so make it longer before we add the character to it
				if ( readerBuffer1 == null )
				{
					readerBuffer1 = new byte[255];
				}
				else if ( readerBuffer1.Length < length + 1 )
				{
					var tmpBuffer = new byte[readerBuffer1.Length * 2];

					Buffer.BlockCopy ( readerBuffer1, 0, tmpBuffer, 0, readerBuffer1.Length );

					readerBuffer1 = tmpBuffer;
				}

				readerBuffer1[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetChars ( readerBuffer1, 0, length );
			}
			else
			{
				result = new char[0];
			}

			return result;
		}

		/// <summary>
		/// The delimiter byte is consumed but not stored. End of stream also ends the read, so a
		/// missing delimiter returns everything that was left. The match is on raw bytes, before
		/// decoding.
		/// </summary>
		string IContextReaderBase.ReadUntilAsString ( byte value, Encoding encode )
		{
			if ( encode == null )
			{
				encode = mDefaultEncoding;
			}

			string result;

			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				if ( r == value )
				{
					break;
				}
				// The buffer isn't long enough, so make it longer before we add the character to it
				else if ( readerBuffer1 == null )
				{
					readerBuffer1 = new byte[255];
				}
				else if ( readerBuffer1.Length < length + 1 )
				{
					var tmpBuffer = new byte[readerBuffer1.Length * 2];

					Buffer.BlockCopy ( readerBuffer1, 0, tmpBuffer, 0, readerBuffer1.Length );

					readerBuffer1 = tmpBuffer;
				}

				readerBuffer1[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetString ( readerBuffer1, 0, length );
			}
			else
			{
				result = String.Empty;
			}

			return result;
		}

		/// <summary>
		/// Same scan as ReadUntilAsString, returning chars.
		/// </summary>
		char[] IContextReaderBase.ReadUntilAsChars ( byte value, Encoding encode )
		{
			if ( encode == null )
			{
				encode = mDefaultEncoding;
			}

			char[] result;

			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				if ( r == value )
				{
					break;
				}
				// The buffer isn't long enough, so make it longer before we add the character to it
				else if ( readerBuffer1 == null )
				{
					readerBuffer1 = new byte[255];
				}
				else if ( readerBuffer1.Length < length + 1 )
				{
					var tmpBuffer = new byte[readerBuffer1.Length * 2];

					Buffer.BlockCopy ( readerBuffer1, 0, tmpBuffer, 0, readerBuffer1.Length );

					readerBuffer1 = tmpBuffer;
				}

				readerBuffer1[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetChars ( readerBuffer1, 0, length );
			}
			else
			{
				result = new char[0];
			}

			return result;
		}

		#region Helpers

		// Get the length of the next read data - helper to above.
		private int ReadLength ( ArrayLengthMode mode )
		{
			int result = 0;

			// Default means the reader's default mode, as it does for the writer.
			if ( mode == ArrayLengthMode.Default )
			{
				mode = mDefaultArrayLengthMode;
			}

			switch ( mode )
			{
				// The four-byte prefix is always little-endian, whatever the number mode: 10 00 00
				// 00 means 16. A prefix with the top bit set is a negative int and is rejected.
				case ArrayLengthMode.FourByte:
					mTarget.Read ( readerBuffer1, 0, 4 );
					result = readerBuffer1[0] | ( readerBuffer1[1] << 8 ) | ( readerBuffer1[2] << 16 ) | ( readerBuffer1[3] << 24 );
					if ( result < 0 )
					{
						throw new System.IO.InvalidDataException ( "Negative length prefix" );
					}
					break;

				// The two- and one-byte prefixes are little-endian too. They cannot be negative
				// and cap lengths at 65535 and 255.
				case ArrayLengthMode.TwoByte:
					mTarget.Read ( readerBuffer1, 0, 2 );
					result = readerBuffer1[0] | ( readerBuffer1[1] << 8 );
					break;

				case ArrayLengthMode.OneByte:
					mTarget.Read ( readerBuffer1, 0, 1 );
					result = readerBuffer1[0];
					break;

				default:
					throw new NotSupportedException ( );
			}

			return result;
		}

		// Read exactly length bytes, growing the buffer only as data arrives
		private byte[] ReadBlock ( byte[] buffer, int length )
		{
			// The new size is min(length, max(2 × filled, 4096)). From a null buffer with length
			// 10000, it grows 4096, 8192, then 10000, so a fresh buffer ends exactly length long.
			// A passed-in buffer already longer than length is used as is and returned longer than
			// length, which is why callers decode with the explicit length. A zero length returns
			// the given buffer, or an empty array for null.
			int filled = 0;

			while ( filled < length )
			{
				if ( buffer == null || buffer.Length == filled )
				{
					int size = (int) Math.Min ( (long) length, Math.Max ( (long) filled * 2, 4096L ) );
					var tmpBuffer = new byte[size];

					if ( buffer != null )
					{
						Buffer.BlockCopy ( buffer, 0, tmpBuffer, 0, filled );
					}

					buffer = tmpBuffer;
				}

				int n = mTarget.Read ( buffer, filled, Math.Min ( length - filled, buffer.Length - filled ) );

				// A read that returns zero or fewer bytes before length is reached throws
				// EndOfStreamException, so no partially filled block is returned.
				if ( n <= 0 )
				{
					throw new System.IO.EndOfStreamException ( );
				}

				filled += n;
			}

			return buffer ?? new byte[0];
		}

		// Read a string who's length is stated first
		private string ReadString ( ArrayLengthMode mode, Encoding encode )
		{
			// A zero length returns String.Empty without reading further or touching _workBuffer.
			string result = String.Empty;

			int length = ReadLength ( mode );

			// Now, read all the bytes that are the string proper
			if ( length > 0 )
			{
				_workBuffer = ReadBlock ( _workBuffer, length );

				result = encode.GetString ( _workBuffer, 0, length );
			}

			return result;
		}

		/// <summary>
		/// Every CR byte is dropped, even in mid-line, so both LF and CRLF endings give the same
		/// text, and the LF itself is consumed. An empty line and end of stream both return
		/// String.Empty, so the return value alone does not tell them apart. Bytes are matched
		/// before decoding.
		/// </summary>
		private string ReadLineFeedString ( Encoding encode )
		{
			string result;

			// Read the entire string into our buffer - exit on EOL/EOS
			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				// Line Feed ends the line, Carriage Return is skipped
				if ( r == 0x0A )
				{
					break;
				}
				if ( r == 0x0D )
				{
					continue;
				}

				// The buffer isn't long enough, so make it longer before we add the character to it
				if ( _workBuffer == null )
				{
					// Storage starts at 255 bytes and doubles when full, and the grown array stays
					// in _workBuffer.
					_workBuffer = new byte[255];
				}
				else if ( _workBuffer.Length < length + 1 )
				{
					var tmpBuffer = new byte[_workBuffer.Length * 2];

					Buffer.BlockCopy ( _workBuffer, 0, tmpBuffer, 0, _workBuffer.Length );

					_workBuffer = tmpBuffer;
				}

				_workBuffer[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetString ( _workBuffer, 0, length );
			}
			else
			{
				result = String.Empty;
			}

			return result;
		}
		/// <summary>
		/// Same scan as ReadLineFeedString, returning chars instead of a string.
		/// </summary>
		private char[] ReadLineFeedCharArray ( Encoding encode )
		{
			char[] result;

			// Read the entire string into our buffer - exit on EOL/EOS
			int length = 0;

			int r;

			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				// Line Feed ends the line, Carriage Return is skipped
				if ( r == 0x0A )
				{
					break;
				}
				if ( r == 0x0D )
				{
					continue;
				}

				// The buffer isn't long enough, so make it longer before we add the character to it
				if ( _workBuffer == null )
				{
					_workBuffer = new byte[255];
				}
				else if ( _workBuffer.Length < length + 1 )
				{
					var tmpBuffer = new byte[_workBuffer.Length * 2];

					Buffer.BlockCopy ( _workBuffer, 0, tmpBuffer, 0, _workBuffer.Length );

					_workBuffer = tmpBuffer;
				}

				_workBuffer[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetChars ( _workBuffer, 0, length );
			}
			else
			{
				result = new char[0];
			}

			return result;
		}

		// Read bytes until we hit a NUL (then return string)
		private string ReadNullTerminatedString ( Encoding encode )
		{
			// The NUL is consumed and not stored. End of stream also ends the string, and a NUL or
			// end of stream at the first byte gives String.Empty, never null.
			string result;

			// Read the entire string into our buffer - exit on NUL/EOS
			int length = 0;

			int r;
			while ( ( r = mTarget.ReadByte ( ) ) > -1 )
			{
				if ( r == 0 )
				{
					break;
				}
				else if ( _workBuffer == null )
				{
					_workBuffer = new byte[255];
				}
				else if ( _workBuffer.Length < length + 1 )
				{
					var tmpBuffer = new byte[_workBuffer.Length * 2];

					Buffer.BlockCopy ( _workBuffer, 0, tmpBuffer, 0, _workBuffer.Length );

					_workBuffer = tmpBuffer;
				}

				_workBuffer[length] = (byte) r;
				length++;
			}

			if ( length > 0 )
			{
				result = encode.GetString ( _workBuffer, 0, length );
			}
			else
			{
				result = String.Empty;
			}

			return result;
		}

		private string NullString ( )
		{
			throw new NotSupportedException ( "Use a different method, NullTerminatedString cannot return null" );
		}

		#endregion

		#endregion

		#region CharReader
		#region Constructors

		/// <summary>
		/// Sizes the decoding buffers and resets the decode state; ReadBuffer reads into the
		/// _byteBuffer set up here. Requests below 128 bytes are raised to 128. maxChars is the
		/// encoding's worst case plus one: for UTF-8, 128 bytes give 129 + 1 = 130.
		/// </summary>
		internal void Initialize ( Encoding encode, bool detectEncoding, int bufferSize )
		{
			if ( bufferSize < 128 )
			{
				bufferSize = 128;
			}

			int maxChars = encode.GetMaxCharCount ( bufferSize ) + 1;

			// The unlocked null test skips the lock in the common case. The test is repeated
			// inside because another reader can take the buffer between the two. The char buffer
			// is taken only if it already holds maxChars.
			if ( bufferSize <= 1024 && _staticByteBuffer != null )
			{
				lock ( staticByteBufferLock )
				{
					if ( _staticByteBuffer != null )
					{
						_byteBuffer = _staticByteBuffer;
						_staticByteBuffer = null;
					}
					if ( _staticCharacterBuffer != null && maxChars <= _staticCharacterBuffer.Length )
					{
						_characterBuffer = _staticCharacterBuffer;
						_staticCharacterBuffer = null;
					}
				}
			}
			if ( _byteBuffer == null )
			{
				_byteBuffer = new byte[bufferSize];
			}
			else
			{
				// A reused buffer is zeroed over the first bufferSize bytes.
				Array.Clear ( _byteBuffer, 0, bufferSize );
			}
			if ( _characterBuffer == null )
			{
				_characterBuffer = new char[maxChars];
			}
			else
			{
				Array.Clear ( _characterBuffer, 0, maxChars );
			}

			_maxBytes = bufferSize;
			_encoding = encode;
			_decoder = encode.GetDecoder ( );

			byte[] preambleBytes = encode.GetPreamble ( );

			// Example: detectEncoding true with an encoding that has a preamble gives 1 + 2 = 3,
			// so both checks in CheckPreamble run.
			preamblecheck = detectEncoding ? 1 : 0;
			preamblecheck += ( preambleBytes.Length == 0 ) ? 0 : 2;

			_charLen = 0;
			_charPos = 0;
		}

		#endregion

		#region Core

		/// <summary>
		/// Refills _byteBuffer from the stream and decodes it into _characterBuffer, returning the
		/// char count, or 0 at end of stream. It reads again whenever the bytes decoded to no
		/// chars, because the decoder holds an incomplete sequence until more bytes come.
		/// </summary>
		private int ReadBuffer ( )
		{
			// Read into Bytebufffer
			_charPos = 0;
			_charLen = 0;

			do
			{
				int len = mTarget.Read ( _byteBuffer, 0, _maxBytes );

				if ( len <= 0 )
				{
					// EOF
					return 0;
				}

				_charLen = ReadCore ( len );

				// UTF-7 can return 0 chars (prepended to next full utf-7 character).
			} while ( _charLen == 0 );
			return _charLen;
		}

		private int ReadCore ( int count )
		{
			// A short read marks _isBlocked.
			_isBlocked = count < _maxBytes;

			if ( preamblecheck > 0 )
			{
				Encoding dataEnc = _encoding;
				int ofs = CheckPreamble ( count );

				// the encoding may have changed due to the byte order mark
				if ( dataEnc != _encoding )
				{
					// If CheckPreamble switched _encoding, the decoder is rebuilt for the new
					// encoding. _characterBuffer is reallocated to the new encoding's worst case
					// when that differs from the old one's.
					int newMax = dataEnc.GetMaxCharCount ( _maxBytes ) + 1;
					int currMax = _encoding.GetMaxCharCount ( _maxBytes ) + 1;

					if ( newMax != currMax )
					{
						_characterBuffer = new char[currMax];
					}
					_decoder = _encoding.GetDecoder ( );
				}
				preamblecheck = 0;
				// The preamble bytes are left out of decoding: with UTF-8 and EF BB BF 41 read,
				// ofs is 3 and only 41 is decoded.
				count -= ofs;
				return _decoder.GetChars ( _byteBuffer, ofs, count, _characterBuffer, 0 );
			}

			return _decoder.GetChars ( _byteBuffer, 0, count, _characterBuffer, 0 );
		}

		/// <summary>
		/// Returns how many leading bytes of _byteBuffer are a byte order mark to skip, and
		/// switches _encoding when another encoding's mark is found. Check 1 skips the configured
		/// preamble only when all its bytes arrived and match. Check 2 then tests, in order: FE FF
		/// (UTF-16BE, 2), FF FE with under 4 bytes (UTF-16LE, 2), EF BB BF (UTF-8, 3), 00 00 FE FF
		/// (UTF-32BE, 4), FF FE 00 00 (UTF-32LE, 4), then any other FF FE (UTF-16LE, 2). For
		/// example, FF FE 41 00 gives UTF-16LE and 2. No match returns 0.
		/// </summary>
		private int CheckPreamble ( int count )
		{
			if ( ( preamblecheck & 0x02 ) == 0x02 ) // Check 1: Standard Preamble for encoding type 
			{
				var prebuffer = _encoding.GetPreamble ( );
				int len = prebuffer.Length;

				// the buffer is larger than the preamble, then check if they are the same.
				if ( count >= len )
				{
					int i = 0;
					for ( ; i < len; i++ )
					{
						if ( _byteBuffer[i] != prebuffer[i] ) break;
					}

					if ( i == len )
						return i;
				}
			}

			if ( ( preamblecheck & 0x01 ) == 0x01 ) // Check 2: Check for other encoding types preambles
			{
				// Each length test returns 0 before a comparison could read past the bytes that
				// arrived.
				if ( count < 2 )
					return 0;

				// UTF-16BE starts with (FE FF)
				if ( _byteBuffer[0] == 0xFE && _byteBuffer[1] == 0xFF )
				{
					_encoding = System.Text.Encoding.BigEndianUnicode;
					return 2;
				}

				// (FF FE) with too few bytes for UTF-32LE is UTF-16LE
				if ( _byteBuffer[0] == 0xFF && _byteBuffer[1] == 0xFE && count < 4 )
				{
					_encoding = System.Text.Encoding.Unicode;
					return 2;
				}

				if ( count < 3 )
					return 0;

				// UTF-8 starts with (EF BB BF)
				if ( _byteBuffer[0] == 0xEF && _byteBuffer[1] == 0xBB && _byteBuffer[2] == 0xBF )
				{
					_encoding = System.Text.Encoding.UTF8;
					return 3;
				}

				if ( count < 4 )
				{
					if ( _byteBuffer[0] == 0xFF && _byteBuffer[1] == 0xFE && _byteBuffer[2] != 0 )
					{
						_encoding = System.Text.Encoding.Unicode;
						return 2;
					}
					return 0;
				}

				// UTF-32BE starts with (00 00 FE FF)
				if ( _byteBuffer[0] == 0x00 && _byteBuffer[1] == 0x00 && _byteBuffer[2] == 0xFE && _byteBuffer[3] == 0xFF )
				{
					_encoding = new System.Text.UTF32Encoding ( true, true );
					return 4;
				}

				if ( _byteBuffer[0] == 0xFF && _byteBuffer[1] == 0xFE )
				{
					// If the third and 4th bytes are NUL, it's UTF-32LE
					if ( _byteBuffer[2] == 0 && _byteBuffer[3] == 0 )
					{
						_encoding = System.Text.Encoding.UTF32;
						return 4;
					}

					// Otherwise it's UTF-16LE
					_encoding = System.Text.Encoding.Unicode;
					return 2;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns the char as an int, or -1 when the stream ends before a whole char decodes.
		/// </summary>
		public int ReadChar ( )
		{
			int num = ReadChars ( _charBuffer1, 0, 1, true );
			return ( num == 1 ) ? _charBuffer1[0] : ( -1 );
		}

		/// <summary>
		/// Same as ReadChar, but the stream is moved back afterwards, so it needs one of the
		/// seekable stream types ReadChars handles.
		/// </summary>
		public int PeekChar ( )
		{
			int num = ReadChars ( _charBuffer1, 0, 1, false );
			return ( num == 1 ) ? _charBuffer1[0] : ( -1 );
		}

		/// <summary>
		/// Fills buffer from startIdx and returns the count, which falls short of count only at end
		/// of stream. Passing advancePosition false turns the call into a peek.
		/// </summary>
		public int ReadChars ( char[] buffer, int startIdx, int count, bool advancePosition = true )
		{
			int byteCount;

			int charCount = ReadCharBuffer ( buffer, startIdx, count, out byteCount );

			// A peek rewinds the stream by the bytes the chars took, which ReadCharBuffer reports in
			// byteCount.
			if ( !advancePosition && charCount > 0 )
			{
				// Only IByteStream and IParallelByteStream can be moved back. Any other stream
				// throws NotSupportedException after its bytes were already consumed. When no char
				// was read, nothing is rewound.
				if ( mTarget is IByteStream )
				{
					( (IByteStream) mTarget ).Seek ( -byteCount, SeekFrom.Current );
				}
				else if ( mTarget is IParallelByteStream )
				{
					( (IParallelByteStream) mTarget ).SeekReadPosition ( -byteCount, SeekFrom.Current );
				}
				else
				{
					throw new NotSupportedException ( );
				}
			}

			return charCount;
		}

		/// <summary>
		/// Returns a new array trimmed to the chars actually read, or an empty array at end of
		/// stream.
		/// </summary>
		public char[] ReadChars ( int count )
		{
			char[] buffer = new char[count];

			int byteCount = 0;

			int r;
			if ( ( r = ReadCharBuffer ( buffer, 0, count, out byteCount ) ) == 0 )
			{
				return new char[0];
			}

			if ( r != count )
			{
				char[] tmpbuffer = new char[r];

				// Buffer.BlockCopy counts bytes, and a char is two bytes, so 3 chars copy 6 bytes.
				Buffer.BlockCopy ( buffer, 0, tmpbuffer, 0, 2 * r );

				return tmpbuffer;
			}

			return buffer;
		}

		/// <summary>
		/// Grows _workBuffer only when it is too small, to 1.3 times the request rounded down: a
		/// request of 256 allocates 332. Old contents are not carried over. ReadCharBuffer only
		/// reads back the byte it just stored, and its decoder already holds the earlier bytes of
		/// the char.
		/// </summary>
		private void EnsureReadBuffer ( int length )
		{
			if ( _workBuffer == null || _workBuffer.Length < length )
			{
				_workBuffer = new byte[(int) ( length * 1.3 )];
			}
		}

		/// <summary>
		/// Bytes are fed in one at a time until the encoding produces a char. This always uses
		/// mDefaultEncoding and never the encoding found from a byte order mark.
		/// </summary>
		private int ReadCharBuffer ( char[] buffer, int index, int count, out int byteCount )
		{
			// A fresh decoder on each call means a char left incomplete at end of stream is
			// dropped, and no partial sequence carries over between calls.
			Decoder decoder = mDefaultEncoding.GetDecoder ( );
			int charCount = 0;
			// Totals the bytes for all chars read; ReadChars uses it to rewind a peek.
			byteCount = 0;
			int c;
			// Each pass feeds single bytes until the decoder emits. The adjustment after the inner
			// loop plus the loop's own increment advances charCount by the number emitted. UTF-8
			// 'é' (C3 A9) gives 0 chars for C3 and 1 for A9.
			for ( ; charCount < count; charCount++ )
			{
				int bytesInChar = 0;
				do
				{
					EnsureReadBuffer ( bytesInChar + 1 );

					c = mTarget.ReadByte ( );
					if ( c == -1 )
					{
						return charCount;
					}

					_workBuffer[bytesInChar++] = (byte) c;
					byteCount++;
					// The decoder keeps an incomplete sequence and gives no char until it is whole.
					c = decoder.GetChars ( _workBuffer, bytesInChar - 1, 1, buffer, index + charCount, false );
				} while ( c <= 0 );
				// A surrogate pair comes out as two chars at once.
				charCount += c - 1;
			}
			return charCount;
		}

		#endregion
		#endregion

	}
}
