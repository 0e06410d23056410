using System;
using System.Collections;

namespace Teltania.Data.Query
{
	/// <summary>
	/// Typed list of queries that keeps each member's ParentTransaction pointing at the
	/// collection's Parent.
	/// </summary>
	public class QueryCollection : System.Collections.CollectionBase
	{
        public QueryCollection()
		{
		}

		/// <summary>
		/// Define how CollectionEnumerator objects are created.
		/// </summary>
		/// <remarks>Must be supported for ICollection.</remarks>
		/// <returns>Returns an IEnumerator for this instance.</returns>
		public IEnumerator GetEnumerator()
		{
			return new QueryBaseCollectionEnumerator(this);
		}

        public QueryBase this[int index]
        {
            get { return (QueryBase)this.List[index]; }
            set { value.ParentTransaction = mParent; this.List[index] = value; }
        }

        public int Add( QueryBase value )
        {
            // Add, Insert and the indexer setter stamp the owner on the query.
            value.ParentTransaction = mParent;
            return this.List.Add( value );
        }

        public bool Contains(QueryBase value)
        {
            return this.List.Contains(value);
        }

        public int IndexOf(QueryBase value)
        {
            return this.List.IndexOf(value);
        }

        public void Remove(QueryBase value)
        {
            // The link is cleared before removal, even when the query was not in this list.
            value.ParentTransaction = null;
            this.List.Remove(value);
        }

        public void Insert( int index, QueryBase value )
        {
            value.ParentTransaction = mParent;
            this.List.Insert( index, value );
        }

        /// <summary>
        /// Nested class to provide typesafe enumeration.
        /// </summary>
        public class QueryBaseCollectionEnumerator : IEnumerator
        {
            /// <summary>
            /// The current element index.
            /// </summary>
            private int mIndex;
            
            /// <summary>
            /// The current element.
            /// </summary>
            private QueryBase mCurrentElement;
            
            private QueryCollection mCollection;

            /// <summary>
            /// The default constructor.
            /// </summary>
            /// <param name="collection">The collection to be enumerated.</param>
            internal QueryBaseCollectionEnumerator(QueryCollection collection)
            {
                mIndex = -1;
                mCollection = collection;
            }

            /// <summary>
            /// Property to get the current element.
            /// </summary>
            /// <remarks>Type-safe version of IEnumerator.Current.</remarks>
            public QueryBase Current
            {
                get 
                {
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
                if (mIndex < (mCollection.Count - 1))
                {
                    mIndex++;
                    mCurrentElement = mCollection[mIndex];
                    return true;
                }

                // enumerator is expecting this
                mIndex = mCollection.Count;
                return false;
            }
        }

    
        private Transaction mParent;
        /// <summary>
        /// Changing Parent pushes the new value to every query already held. Setting the same value
        /// again does nothing.
        /// </summary>
        public Transaction Parent
        {
            get { return mParent; }
            set 
            {
                if (mParent != value) 
                {
                    mParent = value;
                    if (this.Count > 0) 
                    {
                        this.ResetParent();
                    }
                }
            }
        }

        private void ResetParent() {
            int i;
            for (i = 0; i < this.Count; i++) {
                // Goes through the typed indexer, so each item must be a QueryBase.
                this[i].ParentTransaction = mParent;
            }
        }
	}
}
