/*
 * Extends the typed lookup with writes through the indexer, adding, removing and clearing.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface IDictionary<TKey, TValue> : ILookup<TKey, TValue>
    {
        TValue this[TKey key] { get; set; }
        void Add(TKey key, TValue value);
        void Remove(TKey key);
        void Clear();
    }
}
