using System;

namespace Teltania.IO
{
	/// <summary>
	/// Growable in-memory byte stream with one position. The data lies in mBuffer from mStartOffset
	/// on; when a write needs more room, OnAllocateBuffer supplies a larger region and the data is
	/// copied over.
	/// </summary>
	public class ByteStream : IByteStream, IHasByteArray
	{
		private byte[] mBuffer;
		private int mStartOffset;
		private int mAllocatedSpace;
		private int mLength;
		private int mPosition;

		public ByteStream ( )
		{
		}

		/// <summary>
		/// Supplies a region of at least size bytes; subclasses take it from a pool.
		/// </summary>
		protected virtual void OnAllocateBuffer ( int size, out byte[] buffer, out int offset, out int remaining )
		{
			buffer = new byte[size];
			offset = 0;
			remaining = size;
		}

		public IHasByteArray GetMyBuffer ( )
		{
			return this;
		}

		/// <summary>
		/// Empties the stream and lets go of its region, so a reused stream never writes into an
		/// array it was once given.
		/// </summary>
		public void WipeOut ( )
		{
			mBuffer = null;
			mStartOffset = mAllocatedSpace = mLength = mPosition = 0;
		}

		private void EnsureSpace ( int size )
		{
			if ( size > mAllocatedSpace )
			{
				byte[] buffer;
				int offset, remaining;

				OnAllocateBuffer ( Math.Max ( size, Math.Max ( mAllocatedSpace * 2, 256 ) ), out buffer, out offset, out remaining );

				if ( mLength > 0 )
				{
					System.Buffer.BlockCopy ( mBuffer, mStartOffset, buffer, offset, mLength );
				}

				mBuffer = buffer;
				mStartOffset = offset;
				mAllocatedSpace = remaining;
			}
		}

		#region IByteStream

		public long Position { get { return mPosition; } }
		public long Available { get { return mLength - mPosition; } }
		public long Length { get { return mLength; } }
		public bool CanSeek { get { return true; } }

		public void Seek ( long offset, SeekFrom origin )
		{
			long position = offset + ( ( origin == SeekFrom.Begin ) ? 0 : ( origin == SeekFrom.Current ) ? mPosition : mLength );

			if ( position < 0 || position > mLength )
			{
				throw new ArgumentOutOfRangeException ( "offset" );
			}

			mPosition = (int) position;
		}

		public bool HasMore { get { return mPosition < mLength; } }

		public int Read ( byte[] buffer, int offset, int count )
		{
			count = Peek ( buffer, offset, count );
			mPosition += count;
			return count;
		}

		public bool ReadIfAvailable ( byte[] buffer, int offset, int count )
		{
			return count <= mLength - mPosition && Read ( buffer, offset, count ) == count;
		}

		public int Peek ( byte[] buffer, int offset, int count )
		{
			count = Math.Min ( count, mLength - mPosition );

			if ( count > 0 )
			{
				System.Buffer.BlockCopy ( mBuffer, mStartOffset + mPosition, buffer, offset, count );
			}

			return Math.Max ( count, 0 );
		}

		public bool PeekIfAvailable ( byte[] buffer, int offset, int count )
		{
			return count <= mLength - mPosition && Peek ( buffer, offset, count ) == count;
		}

		public int ReadByte ( )
		{
			int result = PeekByte ( );

			if ( result > -1 )
			{
				mPosition++;
			}

			return result;
		}

		public int PeekByte ( )
		{
			return ( mPosition < mLength ) ? mBuffer[mStartOffset + mPosition] : -1;
		}

		/// <summary>
		/// Writes at the position, overwriting what is there and growing the stream past its end.
		/// </summary>
		public void Write ( byte[] buffer, int offset, int count )
		{
			EnsureSpace ( mPosition + count );
			System.Buffer.BlockCopy ( buffer, offset, mBuffer, mStartOffset + mPosition, count );
			mPosition += count;
			mLength = Math.Max ( mLength, mPosition );
		}

		public void Flush ( )
		{
		}

		#endregion

		#region IHasByteArray

		public byte[] Buffer { get { return mBuffer; } }
		public int StartOffset { get { return mStartOffset; } }
		public int AllocatedSpace { get { return mAllocatedSpace; } }

		/// <summary>
		/// The region is the stream's room: the stream holds no data until it is written, and
		/// writes stay within the region unless OnAllocateBuffer gives more room.
		/// </summary>
		public void AssignBuffer ( byte[] buffer, int startOffset, int length )
		{
			mBuffer = buffer;
			mStartOffset = startOffset;
			mAllocatedSpace = length;
			mLength = mPosition = 0;
		}

		#endregion
	}
}
