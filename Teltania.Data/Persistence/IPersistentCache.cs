/*
 * Declares a cache of persistent objects, found by type and identifier, that can be cleared
 * entirely or per type.
 */
using System;

namespace Teltania.Data.Persistence
{
	/// <summary>
	/// Summary description for IPersistentCache.
	/// </summary>
	public interface IPersistentCache
	{
		bool			CanCache	(IPersistentObject value);
		void 			Save		(IPersistentObject value);
		IPersistentObject Find			(System.Type objectType, object id);
		void			Remove(IPersistentObject value);
		void			Clear ();
		void			Clear (System.Type objectType);
	}
}
