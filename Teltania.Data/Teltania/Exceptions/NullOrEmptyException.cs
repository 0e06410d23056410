using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A value that must be given is null or empty.
	/// </summary>
	public class NullOrEmptyException : ExceptionBase
	{
		public NullOrEmptyException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish(string name)
		{
			new NullOrEmptyException(string.Format("[{0}] is null or empty", name)).Process();
		}
	}
}
