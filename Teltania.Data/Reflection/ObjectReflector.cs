/*
 * Collects the instance fields and properties of a type, optionally only those carrying a given
 * attribute, into a typed MemberInfoCollection. The flags widen to non-public members on request
 * and narrow to members declared on the type itself when inherit is false.
 */
using System;
using System.Reflection;

namespace Teltania.Reflection
{
	/// <summary>
	/// Lists the fields and properties of a type, in declaration order.
	/// </summary>
	public class ObjectReflector
	{
		public MemberInfoCollection GetMembers(Type type, bool includeFields, bool includeProperties
			, Type requiredAttribute, bool includeNonPublic, bool inherit)
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			if (includeNonPublic)
			{
				flags |= BindingFlags.NonPublic;
			}
			if (!inherit)
			{
				flags |= BindingFlags.DeclaredOnly;
			}
			MemberInfoCollection result = new MemberInfoCollection();
			// GetMembers also returns methods, constructors and events; the test below keeps only
			// fields and properties.
			foreach (MemberInfo mi in type.GetMembers(flags))
			{
				if (((includeFields && mi is FieldInfo) || (includeProperties && mi is PropertyInfo))
					&& (requiredAttribute == null || mi.IsDefined(requiredAttribute, inherit)))
				{
					result.Add(mi);
				}
			}
			return result;
		}
	}

	public class MemberInfoCollection : System.Collections.CollectionBase
	{
		public MemberInfo this[int index]
		{
			get { return (MemberInfo)List[index]; }
		}

		public int Add(MemberInfo value)
		{
			return List.Add(value);
		}
	}
}
