/*
 * Untyped queue: enqueue single items or collections, dequeue or peek, read First and Last, index
 * into it, and search it by value or position.
 */
using System.Collections;

namespace Teltania.Collections
{
    public interface IQueue
    {
        int Count { get; }
        object this[int index] { get; set; }
        object First { get; }
        object Last { get; }
        void Enqueue(object item);
        void Enqueue(ICollection items);
        object Dequeue();
        object Peek();
        void Clear();
        bool ContainsValue(object item);
        int IndexOf(object item);
    }
}
