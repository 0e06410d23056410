using System;
using System.Collections.Generic;

namespace Teltania.IO
{
	/// <summary>
	/// Pool of reusable objects: Allocate hands out a pooled object or a new one, and an object's
	/// Repool gives it back. Up to Capacity objects are kept; further ones are discarded.
	/// </summary>
	public class ObjectPool<T> : IObjectPool where T : IPoolableObject, new()
	{
		private readonly Stack<T> mItems = new Stack<T> ( );
		private int mCapacity = 1000;

		public int Capacity { get { return mCapacity; } set { mCapacity = value; } }

		public T Allocate ( )
		{
			return Allocate ( OnCreate );
		}

		/// <summary>
		/// create builds the object when the pool has none to hand out.
		/// </summary>
		protected T Allocate ( Func<T> create )
		{
			T item = default ( T );

			lock ( mItems )
			{
				if ( mItems.Count > 0 )
				{
					item = mItems.Pop ( );
				}
			}

			if ( item == null )
			{
				item = create ( );
			}

			item.TrackedBy = this;
			item.IsCheckedOut = true;
			item.PrepareToLeavePool ( );

			return item;
		}

		protected virtual T OnCreate ( )
		{
			return new T ( );
		}

		/// <summary>
		/// An object that is not checked out or still has claims stays where it is.
		/// </summary>
		public void Repool ( IPoolableObject item )
		{
			if ( !item.CanBeRepooled )
			{
				return;
			}

			item.PrepareToEnterPool ( );
			item.IsCheckedOut = false;

			lock ( mItems )
			{
				if ( mItems.Count < mCapacity )
				{
					mItems.Push ( (T) item );
					return;
				}
			}

			item.Discard ( );
		}
	}
}
