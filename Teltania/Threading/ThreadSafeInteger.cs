using System.Threading;

namespace Teltania.Threading
{
	/// <summary>
	/// Integer that several threads may change at once.
	/// </summary>
	public class ThreadSafeInteger
	{
		private int mValue;

		public int Value { get { return mValue; } }

		public int Add ( int value )
		{
			return Interlocked.Add ( ref mValue, value );
		}

		public int Substract ( int value )
		{
			return Interlocked.Add ( ref mValue, -value );
		}
	}
}
