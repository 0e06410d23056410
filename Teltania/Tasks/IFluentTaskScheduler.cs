/*
 * Scheduler whose action-based Run overloads return a fluent API, optionally with input and result
 * types; Run(ITask) returns nothing.
 */
using System;

namespace Teltania.Tasks
{
	public interface IFluentTaskScheduler : ITaskScheduler
	{
		IFluentTaskApi Run(Action<Task> executeAction);
		IFluentTaskApi Run<TInput>(Action<Task<TInput>> executeAction, TInput inputValue);
		IFluentTaskApi Run<TInput, TResult>(Action<Task<TInput, TResult>> executeAction, TInput inputValue);
		void Run(ITask task);
	}
}
