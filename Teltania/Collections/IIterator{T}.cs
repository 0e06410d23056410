/*
 * Typed cursor whose Current, declared as T, hides the untyped property.
 */
namespace Teltania.Collections
{
    public interface IIterator<T> : IIterator
    {
        new T Current { get; }
    }
}
