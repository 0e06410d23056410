using System;
using System.Threading;
using Teltania.Utilities;

namespace Teltania.IO
{
	/// <summary>
	/// Base for objects handed out by an ObjectPool. Repool gives the object back to the pool that
	/// handed it out; the object must not be used after that.
	/// </summary>
	public class PoolableObject : IPoolableObject
	{
		private static IntIdentifier sIds = new IntIdentifier ( );

		private int mId = sIds.Create ( );
		private int mClaims;
		private bool mIsCheckedOut;
		private IObjectPool mTrackedBy;

		public int Id { get { return mId; } }

		/// <summary>
		/// Only a checked-out object with no remaining claims may go back.
		/// </summary>
		public bool CanBeRepooled { get { return mIsCheckedOut && mClaims < 1; } }
		public int Claims { get { return mClaims; } }
		public bool IsCheckedOut { get { return mIsCheckedOut; } set { mIsCheckedOut = value; } }
		public IObjectPool TrackedBy { get { return mTrackedBy; } set { mTrackedBy = value; } }

		/// <summary>
		/// With no pool the object is simply left to be collected.
		/// </summary>
		public void Repool ( )
		{
			if ( mTrackedBy != null )
			{
				mTrackedBy.Repool ( this );
			}
		}

		public void Claim ( )
		{
			Interlocked.Increment ( ref mClaims );
		}

		public void Unclaim ( )
		{
			Interlocked.Decrement ( ref mClaims );
		}

		/// <summary>
		/// Returns null; there is no exclusive claim support.
		/// </summary>
		public object ExclusiveClaim ( )
		{
			return null;
		}

		public void ExclusiveUnclaim ( object tag )
		{
			throw new NotSupportedException ( );
		}

		public virtual void Discard ( )
		{
		}

		public virtual void PrepareToLeavePool ( )
		{
		}

		public virtual void PrepareToEnterPool ( )
		{
		}
	}
}
