/*
 * Whether logging is synchronous or asynchronous; ILogger exposes it as Mode.
 */
namespace Teltania.Logging
{
	public enum LogMode
	{
		Synchronous,
		Asynchronous
	}
}
