/*
 * Declares an object exposing its identifier, persisted and modified flags, and a context.
 */
using Teltania.Data;
using Teltania.Data.Persistence;

namespace Teltania.Data.Persistence
{
	public interface IPersistentObject
	{
		object GetIdentifier();
		bool Persistent{get;}
		bool Modified{get;}
		IPersistentContext Context{get;set;}
	}
}
