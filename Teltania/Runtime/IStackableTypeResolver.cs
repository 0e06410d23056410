/*
 * Type resolver with an Owner and a settable FlattenImplicitNamespaces collection, as held by
 * ITypeResolverStack.
 */
using Teltania.Collections;
using Teltania.Exceptions;

namespace Teltania.Runtime
{
	public interface IStackableTypeResolver : ITypeResolver
	{
		IStackableTypeResolverOwner Owner { get; set; }
		ICollection<string> FlattenImplicitNamespaces { get; set; }
	}
}
