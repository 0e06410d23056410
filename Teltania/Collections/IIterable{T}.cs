/*
 * Typed IIterable whose GetIterator returns an IIterator of T.
 */
namespace Teltania.Collections
{
    public interface IIterable<T> : IIterable
    {
        new IIterator<T> GetIterator();
    }
}
