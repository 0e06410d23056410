/*
 * Typed queue: enqueue single items or, through EnqueueRange, collections; dequeue or peek; read
 * First and Last; index into it; search it by value or position.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public interface IQueue<TValue>
    {
        int Count { get; }
        TValue this[int index] { get; set; }
        TValue First { get; }
        TValue Last { get; }
        void Enqueue(TValue item);
        void EnqueueRange(ICollection<TValue> items);
        TValue Dequeue();
        TValue Peek();
        void Clear();
        bool ContainsValue(TValue item);
        int IndexOf(TValue item);
    }
}
