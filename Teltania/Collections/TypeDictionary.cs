using System;

namespace Teltania.Collections
{
    /// <summary>
    /// Dictionary keyed by type; a missing type reads as the default value.
    /// </summary>
    public class TypeDictionary<TValue> : Dictionary<Type, TValue>
    {
    }
}
