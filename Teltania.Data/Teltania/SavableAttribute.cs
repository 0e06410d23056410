using System;

namespace Teltania
{
	/// <summary>
	/// Marks the fields and properties that are stored and serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class SavableAttribute : Attribute
	{
	}
}
