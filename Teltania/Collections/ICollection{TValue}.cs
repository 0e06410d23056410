using System.Collections.Generic;

namespace Teltania.Collections
{
    /// <summary>
    /// Typed, counted collection whose items can be read by index or copied out as an array.
    /// </summary>
    public interface ICollection<TValue> : IEnumerable<TValue>
    {
        int Count { get; }
        TValue this[int index] { get; }
        TValue[] ToArray();
    }
}
