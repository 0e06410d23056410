/*
 * Untyped cursor: read Current, advance with MoveNext, rewind with MoveFirst.
 */
namespace Teltania.Collections
{
    public interface IIterator
    {
        object Current { get; }
        bool MoveNext();
        void MoveFirst();
    }
}
