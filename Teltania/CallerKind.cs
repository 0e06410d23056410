using System;

namespace Teltania
{
    /// <summary>
    /// Where the first use of a guarded type came from.
    /// </summary>
    [Flags]
    internal enum CallerKind
    {
        Reflection = 1,
        NoCaller = 2,
        ForeignAssembly = 4,
        OwnAssembly = 8
    }
}
