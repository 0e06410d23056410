/*
 * Implements the IClock contract on the Windows performance counter. All timing state is static,
 * so every instance shares one setup, which the static constructor does once: it resets lastTicks,
 * then calls Calibrate.
 */
using System.Runtime.InteropServices;

namespace Teltania
{
    /// <summary>
    /// Implements the clock on top of the performance counter of the system.
    /// </summary>
    [ImplementContract(ContractType = typeof(IClock))]
    internal sealed partial class PerformanceClock : IClock
    {
        private static long frequency;
        private static long startCounter;
        private static long lastTicks;
        private static long lastCounter;
        private static long startTime;
        private static double tickFactor;

        /// <summary>
        /// Reads the current counter value into value; the counter advances at the rate
        /// QueryPerformanceFrequency reports, in counts per second.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern bool QueryPerformanceCounter(ref long value);

        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        public static extern bool QueryPerformanceFrequency(ref long value);

        static PerformanceClock()
        {
            lastTicks = 0;
            Calibrate();
        }
    }
}
