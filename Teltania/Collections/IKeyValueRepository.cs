/*
 * Untyped key-value store: set by pair or KeyValueItem, remove by key, count, or list all items.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface IKeyValueRepository
    {
		void Set(KeyValueItem item);
		void Set(object key, object value);
		void Remove(object key);
		int Count { get; }
		ICollection<KeyValueItem> GetAllItems();
	}
}
