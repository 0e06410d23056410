using Teltania.Text;
using Teltania.Threading;
using Teltania.Collections;
using Teltania.Tasks;

namespace Teltania.Logging
{
    internal sealed partial class LoggerService : ILogger
    {
        /// <summary>
        /// Entries below this priority are assumed to be filtered out; the default is
        /// LogPriority.Release.
        /// </summary>
        private int minimumPriority = LogPriority.Release;
        private ConcurrentQueue<ILogEntry> queue = new ConcurrentQueue<ILogEntry>();
        /// <summary>
        /// The flags are volatile so that a write from one thread is seen by a background reader
        /// without taking a lock.
        /// </summary>
        private volatile bool running = false;
        private volatile bool finished = false;
        /// <summary>
        /// The queue's upper bound on entries defaults to 500.
        /// </summary>
        private int maximumSize = 500;
        protected Stack<int> stack = new Stack<int>();
        /// <summary>
        /// The default is asynchronous logging. Changing Mode has no lock, so it takes effect from
        /// the next read on each thread.
        /// </summary>
        private LogMode mode = LogMode.Asynchronous;

        /// <summary>
        /// Initializes a new instance of the logger.
        /// </summary>
        internal LoggerService()
        {
            // The listener list starts empty, so a logger with no listeners is valid.
            this.listeners = new List<ILogListener>();
        }

        /// <summary>
        /// Gets the mode of logging that is applied to the logger.
        /// </summary>
        /// <value>
        /// The log mode.
        /// </value>
        public LogMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }
    }
}
