/*
 * Task states in declared order: New, Initializing, Running, Done.
 */
namespace Teltania.Tasks
{
	public enum TaskStatus
	{
		New,
		Initializing,
		Running,
		Done
	}
}
