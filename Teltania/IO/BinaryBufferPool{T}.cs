/*
 * Pool that hands out buffers sized for a request. Allocate takes a pooled buffer, or builds one
 * through the creator, and then makes sure it has room for the size asked. Buffers of another type
 * come in through the untyped IBinaryBufferPool members, which cast to T.
 */
using System;

namespace Teltania.IO
{
	/// <summary>
	/// Object pool of binary buffers that sizes each buffer it hands out: a buffer with less room
	/// than asked for gets a new array of the asked size.
	/// </summary>
	public class BinaryBufferPool<T> : ObjectPool<T>, IBinaryBufferPool<T>, IBinaryBufferPool where T : IBinaryBuffer, new()
	{
		private readonly CreateBinaryBufferHandler mCreator;

		public BinaryBufferPool ( )
		{
		}

		public BinaryBufferPool ( CreateBinaryBufferHandler creator )
		{
			mCreator = creator;
		}

		protected override T OnCreate ( )
		{
			// Without a creator, the base pool builds the buffer with new T().
			return ( mCreator != null ) ? (T) mCreator ( ) : base.OnCreate ( );
		}

		public T Allocate ( int size )
		{
			T buffer = Allocate ( );
			Allocate ( size, buffer, false );
			return buffer;
		}

		public T Allocate ( int size, CreateBinaryBufferHandler<T> creator )
		{
			// The creator runs only when the pool has no buffer to hand out; a reused buffer keeps
			// whatever room it already had.
			T buffer = Allocate ( new Func<T> ( creator ) );
			Allocate ( size, buffer, false );
			return buffer;
		}

		public void Allocate ( int size, T message, bool retainOldData )
		{
			// Enough room leaves the buffer as it is. For example, 256 bytes of room and a request
			// for 100 changes nothing, while a request for 300 gives a new 300-byte array at
			// offset 0.
			if ( message.AllocatedSpace < size )
			{
				byte[] buffer = new byte[size];

				if ( retainOldData && message.Buffer != null )
				{
					// Copies the whole old region, all AllocatedSpace bytes, to the start of the
					// new array.
					System.Buffer.BlockCopy ( message.Buffer, message.StartOffset, buffer, 0, message.AllocatedSpace );
				}

				message.AssignBuffer ( buffer, 0, size );
			}
		}

		IBinaryBuffer IBinaryBufferPool.Allocate ( int size )
		{
			return Allocate ( size );
		}

		IBinaryBuffer IBinaryBufferPool.Allocate ( int size, CreateBinaryBufferHandler creator )
		{
			// Wraps the untyped creator so that what it returns is cast to T; a buffer of another
			// type fails that cast at runtime.
			return Allocate ( size, ( ) => (T) creator ( ) );
		}

		void IBinaryBufferPool.Allocate ( int size, IBinaryBuffer message, bool retainOldData )
		{
			Allocate ( size, (T) message, retainOldData );
		}
	}
}
