/*
 * Schedulable work: scheduler link, completion, success and error state, repeat flag, desired
 * start time, and run, stop and completion calls.
 */
using System;

namespace Teltania.Tasks
{
	public interface ITask
	{
		ITaskScheduler Scheduler { get; set; }
		bool IsCompleted { get; }
		bool IsSuccessful { get; }
		Exception Error { get; }
		bool RepeatRequired { get; }
		DateTime DesiredStartTime { get; }
		void Execute();
		void ExecuteAsync();
		void Stop();
		void NotifyCompleted();
	}
}
