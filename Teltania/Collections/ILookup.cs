/*
 * Untyped read-only lookup: count, keys, indexed read, key test, and TryGetValue returning success
 * plus the value.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface ILookup : System.Collections.IEnumerable
    {
        int Count { get; }
        ICollection Keys { get; }
        object this[object key] { get; }
        bool ContainsKey(object key);
        bool TryGetValue(object key, out object value);
    }
}
