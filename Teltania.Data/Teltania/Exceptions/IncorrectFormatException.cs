using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A text does not have the format expected of it.
	/// </summary>
	public class IncorrectFormatException : ExceptionBase
	{
		public IncorrectFormatException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish()
		{
			new IncorrectFormatException("Incorrect format").Process();
		}

		[DebuggerHidden]
		public static void Publish(string name, string format)
		{
			new IncorrectFormatException(string.Format("[{0}] has an incorrect format; expected {1}", name, format)).Process();
		}
	}
}
