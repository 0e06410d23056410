using System;

namespace Teltania.Tasks
{
    /// <summary>
    /// Builds tasks for the fluent Run calls and runs what is queued through OnQueueTask. A task that
    /// asks to repeat is queued again when it completes.
    /// </summary>
    public abstract class FluentTaskSchedulerBase : IFluentTaskScheduler
    {
        protected FluentTaskSchedulerBase()
        {
        }

        /// <summary>
        /// Decides where and when a queued task runs; ExecuteTask runs it.
        /// </summary>
        protected abstract void OnQueueTask(ITask task);

        /// <summary>
        /// Runs the task to completion and reports it completed. Takes an object so it can serve as
        /// a WaitCallback.
        /// </summary>
        protected void ExecuteTask(object state)
        {
            ITask task = (ITask)state;
            task.Execute();
            NotifyTaskCompleted(task);
        }

        public IFluentTaskApi Run(Action<Task> executeAction)
        {
            var task = new Task();
            task.Scheduler = this;
            return task.Run(executeAction);
        }

        public IFluentTaskApi Run<TInput>(Action<Task<TInput>> executeAction, TInput inputValue)
        {
            var task = new Task<TInput>();
            task.Scheduler = this;
            task.Input = inputValue;
            return task.Run(executeAction);
        }

        public IFluentTaskApi Run<TInput, TResult>(Action<Task<TInput, TResult>> executeAction, TInput inputValue)
        {
            var task = new Task<TInput, TResult>();
            task.Scheduler = this;
            task.Input = inputValue;
            return task.Run(executeAction);
        }

        public void Run(ITask task)
        {
            Queue(task);
        }

        public void Queue(ITask task)
        {
            task.Scheduler = this;
            OnQueueTask(task);
        }

        /// <summary>
        /// Stops the task, so it is not queued again.
        /// </summary>
        public void Dequeue(ITask task)
        {
            task.Stop();
        }

        public void NotifyTaskCompleted(ITask task)
        {
            if (task.RepeatRequired)
            {
                Queue(task);
            }
        }
    }
}
