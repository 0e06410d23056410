/*
 * Declares a unit of work that collects added, updated and deleted persistent objects, finds them
 * by type and identifier, and reports changes through Modified and Changed.
 */
using System;
using System.Collections;

using Teltania.Data.Query;

namespace Teltania.Data.Persistence
{

	public interface IPersistentContext
	{
		IPersistentCache Cache
		{
			get;
			set;
		}

		void Add(IPersistentObject value);
		void Add(params IPersistentObject[] values);
		void Add(IList values);
		void Update(IPersistentObject value);
		void Update(params IPersistentObject[] values);
		void Update(IList values);
		void Delete(IPersistentObject value);
		void Delete(params IPersistentObject[] values);
		void Delete(IList values);
		SelectQuery Select{get;}
		
		IPersistentLayer Parent
		{get;}
		
		/// <summary>
		/// Begin returns a scope object, which is the value End and Cancel take.
		/// </summary>
		object Begin();

		void End(object scopeID);
		void Cancel(object scopeID);

		void Persist();

		IPersistentObject Find(System.Type objectType, object id);

		bool Modified
		{get;}

		event EventHandler Changed;
	}
}
