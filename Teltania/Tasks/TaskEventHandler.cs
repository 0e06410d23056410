/*
 * Task event callbacks, one each for Task, Task of input, and Task of input and result.
 */
namespace Teltania.Tasks
{
	public delegate void TaskEventHandler(Task task);
	public delegate void TaskEventHandler<TInput>(Task<TInput> task);
	public delegate void TaskEventHandler<TInput, TResult>(Task<TInput, TResult> task);
}
