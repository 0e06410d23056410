/*
 * Tests object pooling. ObjectPool hands out PoolableObject items, marks them checked out and
 * tracked by the pool, and takes them back on Repool unless they are claimed or already returned.
 * BinaryBufferPool hands out buffers with at least the requested space and can regrow one while
 * keeping its bytes. Item's counter shows how many times the pool prepared an item to re-enter.
 */
using System;
using Teltania.IO;
using Xunit;

namespace Teltania.Tests.CoreIO
{
	public class PoolTests
	{
		private class Item : PoolableObject
		{
			public int Entered;
			/// <summary>
			/// Counts the calls, so a test can see that a second Repool was ignored.
			/// </summary>
			public override void PrepareToEnterPool() { Entered++; }
		}

		[Fact]
		public void PoolHandsBackARepooledItem()
		{
			var pool = new ObjectPool<Item>();
			var item = pool.Allocate();
			Assert.True(item.IsCheckedOut);
			Assert.Same(pool, item.TrackedBy);

			item.Repool();
			Assert.False(item.IsCheckedOut);
			Assert.Equal(1, item.Entered);
			// The pool hands the returned item out again on the next Allocate.
			Assert.Same(item, pool.Allocate());
		}

		[Fact]
		public void ClaimedOrReturnedItemsAreNotTakenBack()
		{
			var pool = new ObjectPool<Item>();
			var claimed = pool.Allocate();
			claimed.Claim();
			// A claimed item is not taken back, so the next Allocate returns a different one.
			claimed.Repool();
			Assert.NotSame(claimed, pool.Allocate());

			claimed.Unclaim();
			claimed.Repool();
			// The second Repool of an item already in the pool is ignored: Entered stays 1 and the
			// item is handed out only once.
			claimed.Repool();
			Assert.Equal(1, claimed.Entered);
			Assert.Same(claimed, pool.Allocate());
			Assert.NotSame(claimed, pool.Allocate());
		}

		[Fact]
		public void BufferPoolSizesTheBuffersItHandsOut()
		{
			// The pool builds each Chunk through this factory; Made shows it did.
			var pool = BinaryBufferPool.Create<Chunk>(() => new Chunk { Made = true });
			var small = pool.Allocate(100);
			Assert.True(small.Made);
			// The buffer can start inside a larger array, so the requested space is counted from
			// StartOffset.
			Assert.True(small.AllocatedSpace >= 100 && small.Buffer.Length >= small.StartOffset + 100);
			small.Buffer[small.StartOffset] = 42;

			small.Repool();
			var again = pool.Allocate(50);
			Assert.Same(small, again);
			// Regrowing the same chunk to 500 keeps the byte written at its start, as the next
			// asserts check.
			pool.Allocate(500, again, true);
			Assert.True(again.AllocatedSpace >= 500);
			Assert.Equal(42, again.Buffer[again.StartOffset]);

			IBinaryBuffer shared = BinaryBufferPool.Default.Allocate(64);
			Assert.True(shared.AllocatedSpace >= 64);
			Assert.Same(BinaryBufferPool.Default, shared.TrackedBy);

			// A pooled message holds only the bytes written to it; its region is room.
			var message = (Teltania.Net.Message)Teltania.Net.MessagePoolFactory.Default.Allocate(16);
			// Count is the 3 bytes written, not the 16 requested.
			message.Writer.WriteBytes(new byte[] { 1, 2, 3 });
			Assert.Equal(3, ((Teltania.Net.IBinaryBufferMessage)message).Count);
		}

		public class Chunk : PoolableObject, IBinaryBuffer
		{
			public bool Made;
			public byte[] Buffer { get; private set; }
			public int StartOffset { get; private set; }
			public int AllocatedSpace { get; private set; }
			public void AssignBuffer(byte[] buffer, int startOffset, int length)
			{
				Buffer = buffer; StartOffset = startOffset; AllocatedSpace = length;
			}
		}
	}
}
