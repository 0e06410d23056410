/*
 * Untyped stack: push items or collections, pop or peek, read First and Last, index into it, and
 * search it by value or position.
 */
using System.Collections;

namespace Teltania.Collections
{
    public interface IStack
    {
        int Count { get; }
        object this[int index] { get; set; }
        object First { get; }
        object Last { get; }
        void Push(object item);
        void PushRange(ICollection items);
        object Pop();
        object Peek();
        void Clear();
        bool ContainsValue(object item);
        int IndexOf(object item);
    }
}
