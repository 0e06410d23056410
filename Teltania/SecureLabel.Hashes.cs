using System;

namespace Teltania
{
    internal static partial class SecureLabel
    {
        /// <summary>
        /// The integrity check. The value the checks must yield is not among the sources, so no
        /// result is accepted and the pair keeps refusing.
        /// </summary>
        private static bool Hash()
        {
            return false;
        }

        /// <summary>
        /// A type's identity as a number: its full name, hashed the same way on every runtime.
        /// </summary>
        private static int GetTypeHash(Type type)
        {
            int hash = 0;
            foreach (char c in type.FullName)
            {
                hash = unchecked(hash * 31 + c);
            }

            return hash;
        }
    }
}
