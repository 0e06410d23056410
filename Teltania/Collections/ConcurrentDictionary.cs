using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Teltania.Collections
{
    /// <summary>
    /// Represents a thread-safe dictionary.
    /// </summary>
    /// <typeparam name="TKey">The type of key used in the dictionary.</typeparam>
    /// <typeparam name="TValue">The type of value to associate with the key.</typeparam>
    public partial class ConcurrentDictionary<TKey, TValue> : ILookup<TKey, TValue>
    {
        /// <summary>
        /// Many readers can hold the lock together. A writer holds it alone.
        /// </summary>
        private readonly ReaderWriterLockSlim slimLock;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentDictionary&lt;TKey,TValue&gt;"/> class.
        /// </summary>
        public ConcurrentDictionary()
        {
            this.dictionary = new Dictionary<TKey, TValue>();
            this.slimLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Gets or sets the value of the element with the specified key.
        /// </summary>
        /// <value>
        /// This property is indexed.
        /// </value>
        public TValue this[TKey key]
        {
            get
            {
                this.slimLock.EnterReadLock();

                try
                {
                    // A missing key reads as the default of TValue.
                    return this.dictionary[key];
                }
                finally
                {
                    this.slimLock.ExitReadLock();
                }
            }
            set
            {
                this.slimLock.EnterWriteLock();

                try
                {
                    this.dictionary[key] = value;
                }
                finally
                {
                    this.slimLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Adds an element with the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        public void Add(TKey key, TValue value)
        {
            this.slimLock.EnterWriteLock();

            try
            {
                // A duplicate key throws DuplicateKeyException under the lock, and the finally
                // block still releases it.
                this.dictionary.Add(key, value);
            }
            finally
            {
                this.slimLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the element with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        public void Remove(TKey key)
        {
            this.slimLock.EnterWriteLock();

            try
            {
                // Removing a missing key does nothing.
                this.dictionary.Remove(key);
            }
            finally
            {
                this.slimLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clears the dictionary.
        /// </summary>
        public void Clear()
        {
            this.slimLock.EnterWriteLock();

            try
            {
                this.dictionary.Clear();
            }
            finally
            {
                this.slimLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the number of elements in the dictionary.
        /// </summary>
        /// <value>
        /// The number of elements in the dictionary.
        /// </value>
        public int Count
        {
            get
            {
                // The count is copied inside the lock so the returned value is one consistent
                // snapshot.
                int count = 0;
                this.slimLock.EnterReadLock();

                try
                {
                    count = this.dictionary.Count;
                }
                finally
                {
                    this.slimLock.ExitReadLock();
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a collection containing the keys of the dictionary.
        /// </summary>
        /// <value>
        /// The collection of keys.
        /// </value>
        public ICollection<TKey> Keys
        {
            get
            {
                this.slimLock.EnterReadLock();

                try
                {
                    // The returned collection is a copy that the dictionary builds and never changes
                    // afterwards, so reading it outside the lock sees no later changes.
                    return this.dictionary.Keys;
                }
                finally
                {
                    this.slimLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets a collection containing the values of the dictionary.
        /// </summary>
        /// <value>
        /// The collection of values.
        /// </value>
        public ICollection<TValue> Values
        {
            get
            {
                this.slimLock.EnterReadLock();

                try
                {
                    // As with Keys, this is a copy, not a live view.
                    return this.dictionary.Values;
                }
                finally
                {
                    this.slimLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Determines whether the dictionary contains an element with the
        /// specified key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        /// <returns>
        /// <b>true</b> if the dictionary contains an element with
        /// the specified key; otherwise <b>false</b>.
        /// </returns>
        public bool ContainsKey(TKey key)
        {
            this.slimLock.EnterReadLock();

            try
            {
                return this.dictionary.ContainsKey(key);
            }
            finally
            {
                this.slimLock.ExitReadLock();
            }
        }

        ILookup<TKey, TValue> ILookup<TKey, TValue>.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The out value is the default for TValue when the key is absent.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            this.slimLock.EnterReadLock();

            try
            {
                return this.dictionary.TryGetValue(key, out value);
            }
            finally
            {
                this.slimLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public ConcurrentDictionary<TKey, TValue> Clone()
        {
            // The clone gets its own lock. Only this dictionary's read lock is held while copying,
            // so writers wait until the copy is finished.
            ConcurrentDictionary<TKey, TValue> clone = new ConcurrentDictionary<TKey, TValue>();

            this.slimLock.EnterReadLock();

            try
            {
                clone.dictionary = this.dictionary.Clone() as Dictionary<TKey, TValue>;
            }
            finally
            {
                this.slimLock.ExitReadLock();
            }

            return clone;
        }
    }
}
