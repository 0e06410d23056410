using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A field or property named in data is not found on the type.
	/// </summary>
	public class MemberNotFoundException : ExceptionBase
	{
		public MemberNotFoundException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish(string name)
		{
			new MemberNotFoundException(string.Format("Member [{0}] is not found", name)).Process();
		}
	}
}
