/*
 * Task carrying a settable Input of type TInput.
 */
namespace Teltania.Tasks
{
	public interface ITask<TInput> : ITask
	{
		TInput Input { get; set; }
	}
}
