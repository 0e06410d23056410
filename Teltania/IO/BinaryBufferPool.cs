namespace Teltania.IO
{
	/// <summary>
	/// The shared default buffer pool, and pools of caller-made buffers.
	/// </summary>
	public static class BinaryBufferPool
	{
		private static IBinaryBufferPool sDefault = new BinaryBufferPool<BinaryBuffer> ( );

		public static IBinaryBufferPool Default { get { return sDefault; } }

		/// <summary>
		/// The pool builds its new buffers with creator.
		/// </summary>
		public static BinaryBufferPool<T> Create<T> ( CreateBinaryBufferHandler creator ) where T : IBinaryBuffer, new()
		{
			return new BinaryBufferPool<T> ( creator );
		}

		/// <summary>
		/// Plain buffer of the default pool.
		/// </summary>
		private sealed class BinaryBuffer : PoolableObject, IBinaryBuffer
		{
			private byte[] mBuffer;
			private int mStartOffset;
			private int mAllocatedSpace;

			public byte[] Buffer { get { return mBuffer; } }
			public int StartOffset { get { return mStartOffset; } }
			public int AllocatedSpace { get { return mAllocatedSpace; } }

			public void AssignBuffer ( byte[] buffer, int startOffset, int length )
			{
				mBuffer = buffer;
				mStartOffset = startOffset;
				mAllocatedSpace = length;
			}
		}
	}
}
