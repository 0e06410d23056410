/*
 * Exposes a byte array with its start offset and allocated space, and lets callers assign one.
 */
using System;

namespace Teltania.IO
{
	public interface IHasByteArray
	{
		byte[] Buffer { get; }
		int StartOffset { get; }
		int AllocatedSpace { get; }
		void AssignBuffer(byte[] buffer, int startOffset, int length);
	}
}
