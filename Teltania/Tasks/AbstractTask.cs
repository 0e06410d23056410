using System;

namespace Teltania.Tasks
{
    /// <summary>
    /// State shared by the task classes and the fluent setup that ends in Done, which hands the
    /// task to its scheduler.
    /// </summary>
    public abstract class AbstractTask : IFluentTaskApi, IFluentStartTimeTaskApi
    {
        protected Exception mError;
        protected bool mStopRequested;
        protected bool mIsSuccessful;
        protected bool mIsCompleted;
        protected ITaskScheduler mScheduler;

        private bool mRepeat;
        private DateTime mDesiredStartTime;

        /// <summary>
        /// A task with no scheduler of its own goes to TaskScheduler.Default.
        /// </summary>
        protected ITaskScheduler GetScheduler()
        {
            return mScheduler ?? TaskScheduler.Default;
        }

        /// <summary>
        /// A Forever task repeats until it is stopped.
        /// </summary>
        protected bool GetRepeatRequired()
        {
            return mRepeat && !mStopRequested;
        }

        protected DateTime GetDesiredStartTime()
        {
            return mDesiredStartTime;
        }

        public IFluentTaskApi Once
        {
            get { mRepeat = false; return this; }
        }

        public IFluentTaskApi Forever
        {
            get { mRepeat = true; return this; }
        }

        public IFluentStartTimeTaskApi Start
        {
            get { return this; }
        }

        public IFluentTaskApi Immediately
        {
            get { mDesiredStartTime = DateTime.Now; return this; }
        }

        public void Done()
        {
            GetScheduler().Queue((ITask)this);
        }
    }
}
