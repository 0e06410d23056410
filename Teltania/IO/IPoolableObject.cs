/*
 * Object a pool tracks: id, checkout flag, owning pool, claim count with Claim and Unclaim, tagged
 * exclusive claims, and preparation for leaving and entering the pool.
 */
namespace Teltania.IO
{
	public interface IPoolableObject
	{
		int Id { get; }
		bool CanBeRepooled { get; }
		int Claims { get; }
		bool IsCheckedOut { get; set; }
		IObjectPool TrackedBy { get; set; }
		void Repool();
		void Claim();
		void Unclaim();
		object ExclusiveClaim();
		void ExclusiveUnclaim(object tag);
		void Discard();
		void PrepareToLeavePool();
		void PrepareToEnterPool();
	}
}
