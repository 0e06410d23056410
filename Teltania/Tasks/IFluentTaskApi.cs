/*
 * Fluent task API: Once and Forever return it again, Start returns the start step, plus Done.
 */
namespace Teltania.Tasks
{
	public interface IFluentTaskApi
	{
		IFluentTaskApi Once { get; }
		IFluentTaskApi Forever { get; }
		IFluentStartTimeTaskApi Start { get; }
		void Done();
	}
}
