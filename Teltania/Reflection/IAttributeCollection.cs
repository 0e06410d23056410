/*
 * Collection of Attribute objects whose MatchAny tests a target against them.
 */
using System;
using System.Collections;
using Teltania.Collections;

namespace Teltania.Reflection
{
    public interface IAttributeCollection : IEnumerable, ICollection<Attribute>
    {
        bool MatchAny(object target);
    }
}
