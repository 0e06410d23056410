/*
 * Declares hooks for an object being added, updated or removed, each receiving a TransactionQuery
 * alongside the object.
 */
using Teltania.Data.Query;

namespace Teltania.Data.Persistence
{
	/// <summary>
	/// Summary description for IPersistentInterceptor.
	/// </summary>
	public interface IPersistentInterceptor
	{
		void ProcessAdd		(IPersistentObject value, TransactionQuery query);
		void ProcessUpdate	(IPersistentObject value, TransactionQuery query);
		void ProcessRemove	(IPersistentObject value, TransactionQuery query);
	}
}
