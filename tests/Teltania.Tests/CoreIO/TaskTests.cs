using System;
using System.Collections.Generic;
using Teltania.Tasks;
using Xunit;

namespace Teltania.Tests.CoreIO
{
	public class TaskTests
	{
		[Fact]
		public void SchedulerRunsTasksOfEachForm()
		{
			var statuses = new List<TaskStatus>();
			var events = new List<string>();

			var api = TaskScheduler.Default.Run(t => { events.Add("execute"); t.Progress = 50; });
			var task = (Task)api;
			task.BeforeExecute += t => events.Add("before");
			task.AfterExecute += t => events.Add("after");
			task.ProgressChanged += t => events.Add("progress " + t.Progress);
			task.StatusChanged += t => statuses.Add(t.Status);
			api.Once.Start.Immediately.Done();

			Assert.Equal(new[] { "before", "execute", "progress 50", "after" }, events);
			Assert.Equal("Initializing Running Done Done", string.Join(" ", statuses));
			Assert.True(task.IsCompleted && task.IsSuccessful);
			Assert.Same(TaskScheduler.Default, task.Scheduler);

			int seen = 0;
			var one = (Task<int>)TaskScheduler.Default.Run<int>(t => seen = t.Input, 7);
			one.AfterExecute += t => seen++;
			one.Done();
			Assert.Equal(8, seen);
			Assert.Equal(TaskStatus.Done, one.Status);

			var two = (Task<int, string>)TaskScheduler.Default.Run<int, string>(t => t.Result = "#" + t.Input, 9);
			two.Done();
			Assert.Equal("#9", two.Result);
			Assert.True(two.IsCompleted && two.IsSuccessful && two.Error == null);
		}

		[Fact]
		public void FailingTaskReportsItsErrorUntilARunSucceeds()
		{
			int runs = 0;
			Action fail = () => { if (++runs == 1) throw new InvalidOperationException("first run"); };

			var tasks = new ITask[] {
				(ITask)TaskScheduler.Default.Run(t => fail()),
				(ITask)TaskScheduler.Default.Run<int>(t => fail(), 1),
				(ITask)TaskScheduler.Default.Run<int, int>(t => fail(), 1),
			};
			foreach (var task in tasks)
			{
				runs = 0;
				((IFluentTaskApi)task).Done();
				Assert.True(task.IsCompleted);
				Assert.False(task.IsSuccessful);
				Assert.Equal("first run", task.Error.Message);

				TaskScheduler.Default.Run(task);
				Assert.True(task.IsSuccessful);
				Assert.Null(task.Error);
			}
		}

		[Fact]
		public void ForeverTaskRepeatsUntilDequeued()
		{
			int runs = 0;
			var api = TaskScheduler.Default.Run<int>(t => { if (++runs == 3) TaskScheduler.Default.Dequeue(t); }, 0);
			api.Forever.Done();
			Assert.Equal(3, runs);
		}
	}
}
