using System;
using System.Security.Cryptography;
using Teltania.Runtime;
using System.IO;
using Teltania.Text;

namespace Teltania
{
    /// <summary>
    /// Represents the high-resolution clock.
    /// </summary>
    public partial class Clock
    {
        private IClock clock;

        /// <summary>
        /// Initializes a new instance of the <see cref="Clock"/> class.
        /// </summary>
        Clock()
        {
            // The clock implementation is resolved once through Services, so every static member
            // uses the same IClock.
            this.clock = Services.Create<IClock>();
        }

        /// <summary>
        /// Gets the current date and time on this computer, expressed
        /// as the local time.
        /// </summary>
        /// <value>The new instance of the <see cref="DateTime"/> class.</value>
        public static DateTime Now
        {
            get { return Instance.clock.Now; }
        }

        /// <summary>
        /// Gets the number of nanoseconds that have elapsed since the clock was initialized.
        /// </summary>
        /// <value>The elapsed nanoseconds.</value>
        public static long Ticks
        {
            get { return Instance.clock.Ticks; }
        }

        /// <summary>
        /// Gets the instance of the clock.
        /// </summary>
        /// <value>The instance of the clock.</value>
        private static Clock Instance
        {
            // The nested Singleton delays creating Clock until the clock is first used.
            get { return Singleton.GetInstance(); }
        }

        private sealed partial class Singleton
        {
            /// <summary>
            /// The nested class's static field is initialised by the runtime, which runs it once
            /// even when several threads race.
            /// </summary>
            private static readonly Clock instance = new Clock();
        }
    }
}
