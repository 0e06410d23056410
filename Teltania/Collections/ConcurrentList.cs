using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Teltania.Collections
{
    /// <summary>
    /// Defines a thread safe list that caches all
    /// attempts to modify the underlying collection
    /// when the collection is locked.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public partial class ConcurrentList<TValue>: IEnumerable<TValue>
    {
        /// <summary>
        /// Every operation on syncList is done while holding syncRoot.
        /// </summary>
        object syncRoot;
        /// <summary>
        /// Adds go into this queue first and are moved into syncList later under syncRoot. Order of
        /// adds is kept because the queue is FIFO.
        /// </summary>
        readonly ConcurrentQueue<TValue> syncQueue;

        bool locked;
        bool upgraded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentList&lt;TValue&gt;"/> class.
        /// </summary>
        public ConcurrentList()
        {
            this.syncList = new List<TValue>();
            this.syncRoot = new object();
            this.syncQueue = new ConcurrentQueue<TValue>();
        }

        /// <summary>
        /// The pending adds are moved into the list. Every caller already holds syncRoot, and the
        /// lock is re-entrant, so the nested lock does not deadlock.
        /// </summary>
        private void UpgradeInternal()
        {
            if (this.upgraded == false)
            {
                return;
            }

            lock (this.syncRoot)
            {
                // While locked is set, Add also takes syncRoot. Its enqueue then waits until the
                // drain has finished.
                this.locked = true;
                TValue value;
                while (this.syncQueue.TryDequeue(out value))
                {
                    this.syncList.Add(value);
                }
                this.locked = false;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.</returns>
        public IEnumerator<TValue> GetEnumerator()
        {
            IEnumerator<TValue> enumerator;
            
            lock (this.syncRoot)
            {
                this.UpgradeInternal();
                // The enumerator walks a copy taken under the lock, so later changes to the list
                // do not reach it.
                enumerator = ((IEnumerable<TValue>)this.syncList.ToArray()).GetEnumerator();
            }

            return enumerator;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            IEnumerator enumerator;

            lock (this.syncRoot)
            {
                this.UpgradeInternal();
                enumerator = this.syncList.ToArray().GetEnumerator();
            }

            return enumerator;
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item">The object to add to the list.</param>
        public void Add(TValue item)
        {
            if (this.locked)
            {
                lock (this.syncRoot)
                {
                    this.syncQueue.Enqueue(item);
                }
            }
            else
            {
                this.syncQueue.Enqueue(item);
            }

            // This marks pending items so the next read moves them into the list first.
            this.upgraded = true;
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="value">The object to add to the list.</param>
        /// <returns>
        /// The position into which the new element was inserted.
        /// </returns>
        public int Add(Object value)
        {
            int index;

            if (this.locked)
            {
                lock (this.syncRoot)
                {
                    // The cast throws InvalidCastException for a value that is not a TValue,
                    // before anything is queued.
                    this.syncQueue.Enqueue((TValue)value);
                }
            }
            else
            {
                this.syncQueue.Enqueue((TValue)value);
            }

            this.upgraded = true;

            lock (this.syncRoot)
            {
                this.UpgradeInternal();
                // The index returned is that of the first equal item, which differs from the new
                // position when duplicates exist.
                index = this.syncList.IndexOf((TValue)value);
            }

            return index;
        }

        /// <summary>
        /// Determines the index of a specific item in the list.
        /// </summary>
        /// <param name="value">The object to locate in the list.</param>
        /// <returns>
        /// The index of <paramref name="value">value</paramref> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(Object value)
        {
            int index;

            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                index = this.syncList.IndexOf((TValue)value);
            }
            return index;
        }

        /// <summary>
        /// Inserts an item to the list at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="value">value</paramref> should be inserted.</param>
        /// <param name="value">The object to insert into the list.</param>
        public void Insert(int index, Object value)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.Insert(index, (TValue)value);
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the list.
        /// </summary>
        /// <param name="value">The object to remove from the list.</param>
        public void Remove(Object value)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.Remove((TValue)value);
            }
        }

        /// <summary>
        /// Removes the list item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Gets or sets the <typeparamref name="TValue"/> at the specified index.
        /// </summary>
        public TValue this[int index]
        {
            get
            {
                TValue value;

                lock (this.syncRoot)
                {
                    this.UpgradeInternal();

                    value = this.syncList[index];
                }

                return value;
            }
            set
            {
                lock (this.syncRoot)
                {
                    this.UpgradeInternal();

                    this.syncList[index] = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the internal <see cref="T:System.Collections.Generic.List`1"></see> of
        /// this wrapper is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the list has a fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.Clear();
            }
        }

        /// <summary>
        /// Copies the <see cref="T:System.Collections.Generic.List`1"></see> elements to an existing one-dimensional <see cref="T:System.Array"></see>, starting at the specified array index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.List`1"></see>. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in the target array at which copying begins.</param>
        public void CopyTo(TValue[] array, Int32 arrayIndex)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the list.
        /// </summary>
        /// <param name="item">The object to remove from the list.</param>
        /// <returns>
        /// true if <paramref name="item">item</paramref> was successfully removed from the list; otherwise, false. This method also returns false if <paramref name="item">item</paramref> is not found in the list.
        /// </returns>
        public bool Remove(TValue item)
        {
            bool removed;

            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                removed = this.syncList.Remove(item);
            }

            return removed;
        }

        /// <summary>
        /// Copies the elements of the list to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from the list. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        public void CopyTo(System.Array array, Int32 index)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                // The cast throws when the array is not a TValue[].
                this.syncList.CopyTo((TValue[])array, index);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the wrapped <see cref="T:System.Collections.Generic.List`1"></see>.
        /// </summary>
        public int Count
        {
            get
            {
                int count;

                lock (this.syncRoot)
                {
                    this.UpgradeInternal();

                    count = this.syncList.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the list.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this.syncRoot;
            }
        }

        /// <summary>
        /// Gets a value indicating whether access to the list is synchronized.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Determines the index of a specific item in the list.
        /// </summary>
        /// <param name="item">The object to locate in the list.</param>
        /// <returns>
        /// The index of <paramref name="item">item</paramref> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(TValue item)
        {
            int index;

            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                index = this.syncList.IndexOf(item);
            }

            return index;
        }

        /// <summary>
        /// Inserts an item to the list at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item">item</paramref> should be inserted.</param>
        /// <param name="item">The object to insert into the list.</param>
        public void Insert(int index, TValue item)
        {
            lock (this.syncRoot)
            {
                this.UpgradeInternal();

                this.syncList.Insert(index, item);
            }
        }
    }
}
