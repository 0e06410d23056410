using System.Threading;

namespace Teltania.Utilities
{
    /// <summary>
    /// Hands out increasing ids, starting at 1, safely across threads.
    /// </summary>
    public class IntIdentifier
    {
        private int mLast;

        public IntIdentifier()
        {
        }

        public int Create()
        {
            return Interlocked.Increment(ref mLast);
        }
    }
}
