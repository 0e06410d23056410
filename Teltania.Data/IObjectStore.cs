using System;

namespace Teltania.Data
{
	/// <summary>
	/// Summary description for IObjectStore.
	/// </summary>
	public interface IObjectStore
	{
		/// <summary>
		/// A minimal store keyed by type and identifier.
		/// </summary>
		void Add(object value);
		void Update(object value);
		void Delete(object value);
		object Find(System.Type objectType, object id);
	}
}
