using System;
using System.Reflection;

namespace Teltania
{
	/// <summary>
	/// Finds a type by its full name in any assembly loaded in the application domain.
	/// </summary>
	public static class TypeFinder
	{
		public static Type GetType(string fullName)
		{
			Type result = Type.GetType(fullName);
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; result == null && i < assemblies.Length; i++)
			{
				result = assemblies[i].GetType(fullName);
			}
			return result;
		}
	}
}
