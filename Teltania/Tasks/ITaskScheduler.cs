/*
 * Scheduler contract for queuing, dequeuing and being notified of completed tasks.
 */
using System.Collections.Generic;

namespace Teltania.Tasks
{
	public interface ITaskScheduler
	{
		void Queue(ITask task);
		void Dequeue(ITask task);
		void NotifyTaskCompleted(ITask task);
	}
}
