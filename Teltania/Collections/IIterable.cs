/*
 * Untyped contract for objects that hand out an IIterator.
 */
namespace Teltania.Collections
{
    public interface IIterable
    {
        IIterator GetIterator();
    }
}
