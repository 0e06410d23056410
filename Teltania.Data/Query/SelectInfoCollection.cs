using System;
using System.Collections;
namespace Teltania.Data.Query
{
	/// <summary>
	/// Typed list of select entries; ToString renders each entry by its SelectType.
	/// </summary>
	public class SelectInfoCollection : System.Collections.CollectionBase
	{
        public SelectInfoCollection()
		{
		}

		/// <summary>
		/// Define how CollectionEnumerator objects are created.
		/// </summary>
		/// <remarks>Must be supported for ICollection.</remarks>
		/// <returns>Returns an IEnumerator for this instance.</returns>
		public IEnumerator GetEnumerator()
		{
			return new SelectInfoCollectionEnumerator(this);
		}

        public SelectInfo this[int index]
        {
            get { return (SelectInfo)this.List[index]; }
            set { this.List[index] = value; }
        }

        public int Add( SelectInfo value )
        {
            return this.List.Add( value );
        }

        public bool Contains(SelectInfo value)
        {
            return this.List.Contains(value);
        }

        public int IndexOf(SelectInfo value)
        {
            return this.List.IndexOf(value);
        }

        public void Remove(SelectInfo value)
        {
            this.List.Remove(value);
        }

        public void Insert( int index, SelectInfo value )
        {
            this.List.Insert( index, value );
        }

        public override String ToString()
        {
            // An empty collection still yields "SELECT " with a trailing space.
            String s = "SELECT ";
            for (int i = 0; i < this.Count; i++) {
                if (i > 0) {
                    s += ", ";
                }
                SelectInfo info = this[i];
                // A SelectType not listed here adds nothing after the separator, leaving a
                // dangling ", ".
                switch (info.Type) {
                    case SelectType.Normal :
                        s += info.FieldName;
                        break;
                    case SelectType.Distinct :
                        // Distinct and each aggregate are written as a function call around the
                        // field, e.g. Sum(Price).
                        s += "Distinct(" + info.FieldName + ")";
                        break;
                    case SelectType.Avg :
                        s += "Avg(" + info.FieldName + ")";
                        break;
                    case SelectType.Max :
                        s += "Max(" + info.FieldName + ")";
                        break;
                    case SelectType.Min :
                        s += "Min(" + info.FieldName + ")";
                        break;
                    case SelectType.Sum :
                        s += "Sum(" + info.FieldName + ")";
                        break;
                }
            }
            return s;
        }
        /// <summary>
        /// Nested class to provide typesafe enumeration.
        /// </summary>
        public class SelectInfoCollectionEnumerator : IEnumerator
        {
            /// <summary>
            /// The current element index.
            /// </summary>
            private int mIndex;
            
            /// <summary>
            /// The current element.
            /// </summary>
            private SelectInfo mCurrentElement;
            
            private SelectInfoCollection mCollection;

            /// <summary>
            /// The default constructor.
            /// </summary>
            /// <param name="collection">The collection to be enumerated.</param>
            internal SelectInfoCollectionEnumerator(SelectInfoCollection collection)
            {
                mIndex = -1;
                mCollection = collection;
            }

            /// <summary>
            /// Property to get the current element.
            /// </summary>
            /// <remarks>Type-safe version of IEnumerator.Current.</remarks>
            public SelectInfo Current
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
                // Count is read on each call, so the collection's current size bounds the
                // enumeration.
                if (mIndex < (mCollection.Count - 1))
                {
                    mIndex++;
                    mCurrentElement = mCollection[mIndex];
                    return true;
                }

                // enumerator is expecting this
                mIndex = mCollection.Count;
                // The index is left at Count, so Current throws until Reset is called.
                return false;
            }
        }
	}
}
