using System;
using System.Collections;
namespace Teltania.Data.Query
{
	/// <summary>
	/// Typed list of ORDER BY entries; ToString renders them in list order as a clause fragment.
	/// </summary>
	public class OrderByInfoCollection : System.Collections.CollectionBase
	{
        public OrderByInfoCollection()
		{
		}

		/// <summary>
		/// Define how CollectionEnumerator objects are created.
		/// </summary>
		/// <remarks>Must be supported for ICollection.</remarks>
		/// <returns>Returns an IEnumerator for this instance.</returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerates through the typed indexer, so each item comes back as OrderByInfo.
			return new OrderByInfoCollectionEnumerator(this);
		}

        public OrderByInfo this[int index]
        {
            get { return (OrderByInfo)this.List[index]; }
            set { this.List[index] = value; }
        }

        public int Add( OrderByInfo value )
        {
            return this.List.Add( value );
        }

        public bool Contains(OrderByInfo value)
        {
            return this.List.Contains(value);
        }

        public int IndexOf(OrderByInfo value)
        {
            return this.List.IndexOf(value);
        }

        public void Remove(OrderByInfo value)
        {
            this.List.Remove(value);
        }

        public void Insert( int index, OrderByInfo value )
        {
            this.List.Insert( index, value );
        }

        public override String ToString()
        {
            // With no entries this still returns "ORDER BY " and a trailing space, so callers
            // check for null before appending.
            String s = "ORDER BY ";
            for (int i = 0; i < this.Count; i++) {
                if (i > 0) {
                    s += ", ";
                }
                OrderByInfo info = this[i];
                // Direction is rendered with the enum's ToString, so its member name is what
                // appears in the text.
                s += info.FieldName + " " + info.Direction;
            }
            return s;
        }

        /// <summary>
        /// Nested class to provide typesafe enumeration.
        /// </summary>
        public class OrderByInfoCollectionEnumerator : IEnumerator
        {
            /// <summary>
            /// The current element index.
            /// </summary>
            private int mIndex;

            /// <summary>
            /// The current element.
            /// </summary>
            private OrderByInfo mCurrentElement;

            private OrderByInfoCollection mCollection;

            /// <summary>
            /// The default constructor.
            /// </summary>
            /// <param name="collection">The collection to be enumerated.</param>
            internal OrderByInfoCollectionEnumerator(OrderByInfoCollection collection)
            {
                mIndex = -1;
                mCollection = collection;
            }

            /// <summary>
            /// Property to get the current element.
            /// </summary>
            /// <remarks>Type-safe version of IEnumerator.Current.</remarks>
            public OrderByInfo Current
            {
                get
                {
                    // Current throws both before the first MoveNext and after the last one,
                    // because MoveNext parks the index at Count.
                    if (mIndex == -1 || mIndex >= mCollection.Count)
                        throw new IndexOutOfRangeException("Enumerator not started.");
                    return mCurrentElement;
                }
            }

            /// <summary>
            /// Definition for Current from IEnumerator.
            /// </summary>
            /// <remarks>Type-unsafe version of this.Current.</remarks>
            object IEnumerator.Current
            {
                get
                {
                    if (mIndex == -1 || mIndex >= mCollection.Count)
                        throw new IndexOutOfRangeException("Enumerator not started.");
                    return mCurrentElement;
                }
            }

            /// <summary>
            /// Reset the index so the object is unusable (required for inheritance).
            /// </summary>
            public void Reset()
            {
                mIndex = -1;
                mCurrentElement = null;
            }

            /// <summary>
            /// Increment the index and make sure you haven't read past the end.
            /// </summary>
            /// <returns>false if you have iterated past the end of the collection.</returns>
            public bool MoveNext()
            {
                // Count is read on every call, so items added during enumeration are picked up
                // rather than raising an error.
                if (mIndex < (mCollection.Count - 1))
                {
                    mIndex++;
                    // The element is cached here; Current returns this copy even if the list slot
                    // is replaced afterwards.
                    mCurrentElement = mCollection[mIndex];
                    return true;
                }

                // enumerator is expecting this
                mIndex = mCollection.Count;
                return false;
            }
        }
	}
}
