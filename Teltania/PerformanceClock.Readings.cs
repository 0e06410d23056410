using System;

namespace Teltania
{
    internal sealed partial class PerformanceClock
    {
        /// <summary>
        /// Takes the counter's frequency and a start reading together with the local time, so Now
        /// is the start time plus the counter's elapsed time.
        /// </summary>
        private static void Calibrate()
        {
            QueryPerformanceFrequency(ref frequency);
            QueryPerformanceCounter(ref startCounter);
            startTime = DateTime.Now.Ticks;
            lastCounter = startCounter;
            // nanoseconds per count
            tickFactor = 1000000000.0 / frequency;
        }

        public DateTime Now
        {
            // DateTime ticks are 100 nanoseconds long.
            get { return new DateTime(startTime + this.Ticks / 100, DateTimeKind.Local); }
        }

        public long Ticks
        {
            get
            {
                long counter = 0;
                QueryPerformanceCounter(ref counter);
                lastCounter = counter;
                lastTicks = (long)((counter - startCounter) * tickFactor);
                return lastTicks;
            }
        }
    }
}
