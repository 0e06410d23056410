/*
 * Runs tasks on TaskScheduler.Default in each form: no input, one input, and an input with a
 * result. The tests check event order, status changes, errors and repeats. Run only builds a task;
 * a fluent chain ending in Done hands it to the scheduler, which runs it on the thread pool. Each
 * test therefore waits, with a bound, for the state it expects instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Teltania.Tasks;
using Xunit;

namespace Teltania.Tests.CoreIO
{
	public class TaskTests
	{
		/// <summary>
		/// The default scheduler runs tasks on the thread pool, so a test waits, bounded, for what
		/// the run leaves behind.
		/// </summary>
		private static void WaitFor(Func<bool> condition)
		{
			// Waits up to ten seconds, so a task that never finishes fails the test instead of
			// hanging it.
			Assert.True(SpinWait.SpinUntil(condition, 10000));
		}

		[Fact]
		public void SchedulerRunsTasksOfEachForm()
		{
			var statuses = new List<TaskStatus>();
			var events = new List<string>();
			var finished = new ManualResetEventSlim();

			var api = TaskScheduler.Default.Run(t => { events.Add("execute"); t.Progress = 50; });
			var task = (Task)api;
			task.BeforeExecute += t => events.Add("before");
			task.AfterExecute += t => events.Add("after");
			task.ProgressChanged += t => events.Add("progress " + t.Progress);
			// The run is expected to report four status changes, Done twice among them, so the
			// fourth one releases the wait.
			task.StatusChanged += t => { statuses.Add(t.Status); if (statuses.Count == 4) finished.Set(); };
			// The handlers are attached before Done, so no event can be missed.
			api.Once.Start.Immediately.Done();
			Assert.True(finished.Wait(10000));

			Assert.Equal(new[] { "before", "execute", "progress 50", "after" }, events);
			Assert.Equal("Initializing Running Done Done", string.Join(" ", statuses));
			Assert.True(task.IsCompleted && task.IsSuccessful);
			Assert.Same(TaskScheduler.Default, task.Scheduler);

			int seen = 0;
			// The action copies Input 7 into seen, and AfterExecute then adds one, giving 8 once
			// both have run.
			var one = (Task<int>)TaskScheduler.Default.Run<int>(t => seen = t.Input, 7);
			one.AfterExecute += t => seen++;
			one.Done();
			WaitFor(() => one.IsCompleted);
			Assert.Equal(8, seen);
			Assert.Equal(TaskStatus.Done, one.Status);

			// The action builds Result from Input 9, giving "#9".
			var two = (Task<int, string>)TaskScheduler.Default.Run<int, string>(t => t.Result = "#" + t.Input, 9);
			two.Done();
			WaitFor(() => two.IsCompleted);
			Assert.Equal("#9", two.Result);
			Assert.True(two.IsCompleted && two.IsSuccessful && two.Error == null);
		}

		[Fact]
		public void FailingTaskReportsItsErrorUntilARunSucceeds()
		{
			int runs = 0;
			// Throws only on the first run, so running the same task again succeeds.
			Action fail = () => { if (++runs == 1) throw new InvalidOperationException("first run"); };

			var tasks = new ITask[] {
				(ITask)TaskScheduler.Default.Run(t => fail()),
				(ITask)TaskScheduler.Default.Run<int>(t => fail(), 1),
				(ITask)TaskScheduler.Default.Run<int, int>(t => fail(), 1),
			};
			foreach (var task in tasks)
			{
				// runs is shared by the three tasks and reset, so each one fails exactly once.
				runs = 0;
				((IFluentTaskApi)task).Done();
				WaitFor(() => task.IsCompleted);
				Assert.False(task.IsSuccessful);
				Assert.Equal("first run", task.Error.Message);

				// Running the failed task again must succeed and clear Error.
				TaskScheduler.Default.Run(task);
				WaitFor(() => runs == 2);
				Assert.True(task.IsSuccessful);
				Assert.Null(task.Error);
			}
		}

		[Fact]
		public void ForeverTaskRepeatsUntilDequeued()
		{
			int runs = 0;
			// Forever makes the task repeat until its third run, when it dequeues itself.
			var api = TaskScheduler.Default.Run<int>(t => { if (++runs == 3) TaskScheduler.Default.Dequeue(t); }, 0);
			api.Forever.Done();
			// Also waits for RepeatRequired to drop, so the count is read after repeating has
			// stopped.
			WaitFor(() => runs == 3 && !((ITask)api).RepeatRequired);
			Assert.Equal(3, runs);
		}

		[Fact]
		public void DoneHandsTheTaskToThePool()
		{
			int caller = Thread.CurrentThread.ManagedThreadId;
			int runner = caller;
			var gate = new ManualResetEventSlim();
			var task = (Task)TaskScheduler.Default.Run(t => { gate.Wait(5000); runner = Thread.CurrentThread.ManagedThreadId; });

			// Done returns before the action passes the gate, so the task is still incomplete; the
			// action then records a thread other than the caller's.
			task.Done();
			Assert.False(task.IsCompleted);
			gate.Set();
			WaitFor(() => task.IsCompleted);
			Assert.NotEqual(caller, runner);
		}
	}
}
