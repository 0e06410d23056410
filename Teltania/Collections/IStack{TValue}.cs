/*
 * Typed stack with push, PushRange, pop, peek, First, Last, indexing and IndexOf; unlike IStack it
 * declares no ContainsValue.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface IStack<TValue>
    {
        int Count { get; }
        TValue this[int index] { get; set; }
        TValue First { get; }
        TValue Last { get; }
        void Push(TValue item);
        void PushRange(ICollection<TValue> items);
        TValue Pop();
        TValue Peek();
        void Clear();
        int IndexOf(TValue item);
    }
}
