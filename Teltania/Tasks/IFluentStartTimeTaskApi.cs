/*
 * Fluent start step: Immediately returns the main task API; Done is also offered.
 */
namespace Teltania.Tasks
{
	public interface IFluentStartTimeTaskApi
	{
		IFluentTaskApi Immediately { get; }
		void Done();
	}
}
