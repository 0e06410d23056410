using Teltania.Logging;
using Teltania.Runtime;
using System.Threading;

namespace Teltania.Tasks
{
    internal sealed partial class DefaultTaskScheduler : FluentTaskSchedulerBase, IFluentTaskScheduler
    {
        /// <summary>
        /// The delegate is created once and kept, so each hand-off to the thread pool does not
        /// allocate a new WaitCallback.
        /// </summary>
        readonly WaitCallback taskExecutionHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultTaskScheduler"/> class.
        /// </summary>
        public DefaultTaskScheduler(): base()
        {
            this.taskExecutionHandler = this.ExecuteTask;
        }
 
        /// <summary>
        /// Queues the task to the scheduler.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        protected override void OnQueueTask(ITask task)
        {
            // The task runs on a thread-pool thread, so the queuing thread does not wait for it.
            ThreadPool.QueueUserWorkItem(this.taskExecutionHandler, task);
        }
    }
}
