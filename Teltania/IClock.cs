using System;

namespace Teltania
{
    /// <summary>
    /// A source of the current time and of elapsed nanoseconds.
    /// </summary>
    public interface IClock
    {
        DateTime Now { get; }
        long Ticks { get; }
    }
}
