/*
 * Untyped list with index access, appending, inserting, removal by value or index, and clearing.
 */
namespace Teltania.Collections
{
    public interface IList : ICollection, System.Collections.IEnumerable
    {
        object this[int index] { get; set; }
        int Add(object value);
        void Insert(int index, object value);
        bool Remove(object value);
        bool RemoveAt(int index);
        void Clear();
    }
}
