using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A file that must exist is not found.
	/// </summary>
	public class FileNotFoundException : ExceptionBase
	{
		public FileNotFoundException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish(string filename)
		{
			new FileNotFoundException(string.Format("File [{0}] is not found", filename)).Process();
		}
	}
}
