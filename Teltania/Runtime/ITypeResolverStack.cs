/*
 * Stack of stackable resolvers that is itself a resolver, with a parameterless Push.
 */
using Teltania.Collections;

namespace Teltania.Runtime
{
	public interface ITypeResolverStack : IStack<IStackableTypeResolver>, ITypeResolver
	{ 
		void Push();
	}
}
