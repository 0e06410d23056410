/*
 * Typed read-only lookup with key and value collections, indexed read, key tests and a Clone
 * returning another typed lookup.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface ILookup<TKey, TValue>
    {
        int Count { get; }
        ICollection<TKey> Keys { get; }
        ICollection<TValue> Values { get; }
        TValue this[TKey key] { get; }
        bool TryGetValue(TKey key, out TValue value);
        bool ContainsKey(TKey key);
        ILookup<TKey, TValue> Clone();
    }
}
