/*
 * Builds an error that names a value, its runtime type and the expected type, then hands it to
 * Process. A null value is described by the word null rather than by a type.
 */
using System;
using System.Diagnostics;

namespace Teltania.Exceptions
{
	/// <summary>
	/// A value is not of the type expected of it.
	/// </summary>
	public class IncompatibleTypeException : ExceptionBase
	{
		public IncompatibleTypeException(string message) : base(message)
		{
		}

		[DebuggerHidden]
		public static void Publish(string name, object value, Type expectedType)
		{
			new IncompatibleTypeException(string.Format("[{0}] of type {1} is not compatible with {2}"
				, name, value == null ? "null" : value.GetType().FullName, expectedType.FullName)).Process();
		}

		[DebuggerHidden]
		public static void Publish(object value, Type expectedType)
		{
			// The two-argument form names the value "value" in the message.
			Publish("value", value, expectedType);
		}
	}
}
