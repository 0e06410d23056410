/*
 * Service contract that receives ExceptionBase errors through LogException.
 */
namespace Teltania.Exceptions
{
	public interface IExceptionLogService
	{
		void LogException(ExceptionBase error);
	}
}
