/*
 * Separate read and write locks, each acquired blocking or with a millisecond timeout, returning a
 * value that the matching release takes back.
 */
namespace Teltania.Threading
{
	public interface IReadWriteLock
	{
		object AcquireReadLock();
		bool TryAcquireReadLock(out object lockValue, int timeoutInMs);
		void ReleaseReadLock(object lockValue);
		object AcquireWriteLock();
		bool TryAcquireWriteLock(out object lockValue, int timeoutInMs);
		void ReleaseWriteLock(object lockValue);
	}
}
