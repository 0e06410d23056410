/*
 * Exclusive lock whose acquire returns a value that ReleaseLock takes back.
 */
namespace Teltania.Threading
{
	public interface ILock
	{
		object AcquireLock();
		bool TryAcquireLock(out object lockValue, int timeoutInMs);
		void ReleaseLock(object lockValue);
	}
}
