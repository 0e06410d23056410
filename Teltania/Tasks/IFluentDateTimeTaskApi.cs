/*
 * Fluent task scheduling step that offers nothing but Done.
 */
namespace Teltania.Tasks
{
	public interface IFluentDateTimeTaskApi
	{
		void Done();
	}
}
