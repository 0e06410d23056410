using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A type named in data is not found in the loaded assemblies.
	/// </summary>
	public class TypeNotFoundException : ExceptionBase
	{
		public TypeNotFoundException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish(string typeName)
		{
			new TypeNotFoundException(string.Format("Type [{0}] is not found", typeName)).Process();
		}
	}
}
