/*
 * Typed list over ICollection of TValue: indexed get and set, appending single items, collections
 * or arrays, inserting at an index, removal by value or index, and clearing.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface IList<TValue> : System.Collections.Generic.IEnumerable<TValue>, ICollection<TValue>
    {
        TValue this[int index] { get; set; }
        int Add(TValue value);
        void AddRange(ICollection<TValue> items);
        void AddRange(TValue[] items);
        void Insert(int index, TValue value);
        bool Remove(TValue value);
        bool RemoveAt(int index);
        void Clear();
    }
}
