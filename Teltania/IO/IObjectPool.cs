/*
 * Pool contract whose only member, Repool, takes back an IPoolableObject.
 */
namespace Teltania.IO
{
	public interface IObjectPool
	{
		void Repool(IPoolableObject item);
	}
}
