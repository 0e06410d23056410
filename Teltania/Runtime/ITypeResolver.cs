/*
 * Maps type names to Types. Names are added through Register or DiscoverAssembly, and Resolve and
 * Contains each accept no namespace, one candidate namespace or a collection of them.
 * DiscoveredNamespaces and ImplicitNamespaces expose namespace lists.
 */
using System;
using System.Reflection;
using Teltania.Collections;

namespace Teltania.Runtime
{
	public interface ITypeResolver
	{
		void Register(string name, Type targetType);
		Type Resolve(string typeName);
		Type Resolve(string typeName, string possibleNamespace);
		Type Resolve(string typeName, ICollection<string> possibleNamespaces);
		bool Contains(string typeName);
		bool Contains(string typeName, string possibleNamespace);
		bool Contains(string typeName, ICollection<string> possibleNamespaces);
		ICollection<string> DiscoveredNamespaces { get; }
		void DiscoverAssembly(Assembly target);
		IList<string> ImplicitNamespaces { get; }
	}
}
