using System;
using System.Collections;
using Teltania.Collections;

namespace Teltania.Data
{
	/// <summary>
	/// Typed list of conditions; Match fills it with the SingleConditions that failed.
	/// </summary>
	public class ConditionCollection : Teltania.Collections.CollectionBase
	{
		#region Enumerator
		/// <summary>
		/// Reads the collection live through the indexer, so changing the list while enumerating
		/// gives shifted or missing items instead of an error.
		/// </summary>
		public class ConditionCollectionEnumerator : IEnumerator
		{
			int mIndex;
			Condition mCurrentElement;
			ConditionCollection mCollection;

			/// <summary>
			/// Initializing constructor.
			/// </summary>
			/// <param name="collection">Collection to use.</param>
			internal ConditionCollectionEnumerator(ConditionCollection collection)
			{
			  mIndex = -1;
			  mCollection = collection;
			}

			#region Members
			/// <summary>
			/// Current value of the enumerator.
			/// </summary>
			public Condition Current
			{
			  get
				{
				  if ((mIndex == -1) || (mIndex >= mCollection.Count))
						throw new IndexOutOfRangeException("Enumerator not started.");
				  return mCurrentElement;
				}
			}
			object IEnumerator.Current
			{
			  get
				{
				  if ((mIndex == -1) || (mIndex >= mCollection.Count))
						throw new IndexOutOfRangeException("Enumerator not started.");
				  return mCurrentElement;
				}
			}

			/// <summary>
			/// Reset iterator.
			/// </summary>
			public void Reset()
			{
			  mIndex = -1;
			  mCurrentElement = null;
			}

			public bool MoveNext()
			{
				// After the last item the index is parked at Count, so Current throws and later
				// MoveNext calls keep returning false.
				if (mIndex < (mCollection.Count - 1))
				{
					mIndex ++;
					mCurrentElement = mCollection[mIndex];
					return true;
				}
				
				mIndex = mCollection.Count;
				return false;
			}
			#endregion
		}
		#endregion

		public ConditionCollection()
		{}

		public Condition this[int index]
		{
			get { return (Condition) List[index]; }
			set	{ List[index] = value; }
		}

		public int Add(Condition value)
		{
			return List.Add(value);
		}
		
		/// <summary>
		/// Contains, IndexOf and Remove go through the Equals overrides, so they find conditions
		/// that are equal by content, not only the same instance.
		/// </summary>
		public bool Contains(Condition value)
		{
			return List.Contains(value);
		}		

		public int IndexOf(Condition value)
		{
			return List.IndexOf(value);
		}

		public void Remove(Condition value)
		{
		  List.Remove(value);
		}

		/// <summary>
		/// Returns the enumerator for this object.
		/// </summary>
		/// <returns>New enumerator.</returns>
		public new IEnumerator GetEnumerator()
		{
		  return new ConditionCollectionEnumerator(this);
		}

		/// <summary>
		/// Inserts an items into the list.
		/// </summary>
		/// <param name="index">Index where to insert.</param>
		/// <param name="value">Item to insert.</param>
		public void Insert(int index, Condition value)
		{
		  List.Insert(index, value);
		}
	}
}
