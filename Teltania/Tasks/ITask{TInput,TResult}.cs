/*
 * Task carrying a settable Input of TInput and Result of TResult.
 */
namespace Teltania.Tasks
{
	public interface ITask<TInput, TResult> : ITask
	{
		TInput Input { get; set; }
		TResult Result { get; set; }
	}
}
