namespace Teltania.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Teltania.Exceptions;

    /// <summary>Generic dictionary class that uses an integer as key.</summary>
    public class IntDictionary<TValue> : System.Collections.ICollection, System.Collections.IDictionary, IDictionary<int, TValue>, ILookup<int, TValue>, IDictionary, ILookup
    {
        /// <summary>
        /// Fraction of capacity that may fill before the table grows; threshold is derived from it
        /// and capacity.
        /// </summary>
        private float loadFactor;

        /// <summary>
        /// Handed out as SyncRoot; no member of this class locks on it.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Entry count at which the next insert of a new key triggers Rehash. With 101 buckets and
        /// 0.75 it is (int)75.75 = 75.
        /// </summary>
        private int threshold;

        /// <summary>
        /// Bucket count, kept equal to table.Length; every index is computed modulo this value, so
        /// the two must change together.
        /// </summary>
        private int capacity;

        private int count = 0;

        private Entry[] table;

        #region Constructors
        public IntDictionary(int initialCapacity, float loadFactor)
        {
            // A zero capacity would make the modulo in every lookup divide by zero, and a
            // non-positive load factor would give a threshold that never admits an entry.
            if (initialCapacity <= 0 || loadFactor <= 0)
            {
                throw new ArgumentException();
            }
            this.loadFactor = loadFactor;
            table = new Entry[initialCapacity];
            capacity = initialCapacity;
            // The cast truncates, so a small capacity can yield a threshold of zero, e.g. 1 * 0.75
            // = 0; every insert then rehashes before adding.
            threshold = (int)(initialCapacity * loadFactor);
        }

        public IntDictionary(int initialCapacity)
            : this(initialCapacity, 0.75f)
        {
        }

        /// <summary>
        /// 101 buckets with a 0.75 load factor, allowing 75 entries before the first Rehash.
        /// </summary>
        public IntDictionary()
            : this(101, 0.75f)
        {
        }
        #endregion


        /// <summary>
        /// Create a new instance of the same type and the given initial capacity
        /// with small overhead to introduce the new type
        /// </summary>
        /// <param name="capacity">the initialize capacity of new instance</param>
        /// <returns>the new instance</returns>
        protected virtual IntDictionary<TValue> OnCreateNewInstance(int capacity)
        {
            // Subclasses override this so Clone returns their own type rather than the base
            // dictionary.
            return new IntDictionary<TValue>(capacity);
        }


        /// <summary>
        /// Clear collection property cache such as <see cref="Keys"/> and <see cref="Values"/>
        /// </summary>
        void ResetCollectionPropertyCache()
        {
            keysCache = null;
            valuesCache = null;
        }

        private ICollection<int> keysCache;
        /// <summary>
        /// Builds the key list once and reuses it until the next insert, removal or clear. Callers
        /// receive the cached list itself, so changes they make to it show up in later Keys
        /// results.
        /// </summary>
        ICollection<int> KeysPrivate()
        {
            ICollection<int> _keys;

            if (keysCache != null)
            {
                _keys = keysCache;
            }
            else
            {
                // Sized from count, so count must match the number of chained entries exactly or
                // the array write goes out of range.
                int[] keysArray = new int[count];
                int keysIndex = 0;

                // Buckets are walked from the last to the first, so key order follows bucket
                // layout and changes after a rehash.
                for (int i = table.Length; i-- > 0; )
                {
                    for (Entry entry = table[i]; entry != null; entry = entry.next)
                    {
                        keysArray[keysIndex++] = entry.key;
                    }
                }

                List<int> list = new List<int>(keysArray);
                _keys = list;
                keysCache = list;
            }

            return _keys;
        }

        private ICollection<TValue> valuesCache;

        /// <summary>
        /// Returns a collection of the values contained in this dictionary
        /// </summary>
        /// <returns>the collection of values</returns>
        public ICollection<TValue> GetValues()
        {
            ICollection<TValue> _values;

            if (valuesCache != null)
            {
                _values = valuesCache;
            }
            else
            {
                TValue[] valuesArray = new TValue[count];
                int j = 0;
                for (int i = table.Length; i-- > 0; )
                {
                    for (Entry entry = table[i]; entry != null; entry = entry.next)
                    {
                        valuesArray[j++] = entry.value;
                    }
                }

                List<TValue> list = new List<TValue>(valuesArray);
                _values = list;
                // cache 
                valuesCache = list;
            }

            return _values;
        }

        #region ILookup support...

        /// <summary>
        /// Return a collection of object that are the keys for this instance
        /// </summary>
        ICollection ILookup.Keys
        {
            get
            {
                // The capacity argument reserves space only; the keys are appended.
                List<int> _keys = new List<int>(count);

                for (int i = table.Length; i-- > 0; )
                {
                    for (Entry entry = table[i]; entry != null; entry = entry.next)
                    {
                        _keys.Add(entry.key);
                    }
                }
                return _keys;
            }
        }

        /// <summary>
        /// Return the value for the given key
        /// </summary>
        object ILookup.this[object key]
        {
            get
            {
                // The cast throws InvalidCastException for a key that is not a boxed int; the same
                // applies to every object-keyed member below.
                return this[(int)key];
            }
        }

        /// <summary>
        /// Implementation of ILookup
        /// </summary>
        /// <param name="key">the key</param>
        /// <returns>true or false</returns>
        bool ILookup.ContainsKey(object key)
        {
            return ContainsKey((int)key);
        }

        bool ILookup.TryGetValue(object key, out object value)
        {
            // extract the int first
            TValue typedValue;
            // A missing key still reports false, but value is set to the boxed default of TValue
            // rather than null.
            bool result = this.TryGetValue((int)key, out typedValue);

            value = typedValue;
            return result;
        }
        #endregion

        #region IDictionary support

        /// <summary>
        /// Return or set the value for the given key
        /// </summary>
        object IDictionary.this[object key]
        {
            get
            {
                return this[(int)key];
            }
            set
            {
                // A null value cast to a value-type TValue throws NullReferenceException.
                this[(int)key] = (TValue)value;
            }
        }

        /// <summary>
        /// Adds the given key and value
        /// </summary>
        /// <param name="key">the key to add</param>
        /// <param name="value">the value to add</param>
        void IDictionary.Add(object key, object value)
        {
            this.Add((int)key, (TValue)value);
        }

        void IDictionary.Remove(object key)
        {
            this.Remove((int)key);
        }
        #endregion
        #region Public methods/properties

        public ICollection<int> Keys
        {
            get { return KeysPrivate(); }
        }

        public ICollection<TValue> Values
        {
            get { return GetValues(); }
        }

        /// <summary>Returns the number of intMappings.</summary>
        /// <returns> number of intMappings.</returns>
        public int Count { get { return count; } }

        /// <summary>Creates a copied clone of the dictionary.</summary>
        /// <returns> the cloned dictionary.</returns>
        public ILookup<int, TValue> Clone()
        {

            IntDictionary<TValue> destination = OnCreateNewInstance(capacity);
            CopyTo(destination);
            return destination;
        }

        /// <summary>Gets the value to which the specified key is mapped.</summary>
        /// <returns> true if this dictionary contains the specified key.</returns>
        public bool TryGetValue(int key, out TValue value)
        {
            // The key serves as its own hash. Masking with int.MaxValue clears the sign bit so
            // negative keys still give a non-negative index, e.g. -5 & int.MaxValue = 2147483643,
            // then modulo capacity.
            Entry[] intMap = table;
            int hash = key;
            int index = (hash & int.MaxValue) % capacity;
            for (Entry e = intMap[index]; e != null; e = e.next)
            {
                if (e.hash == hash && e.key == key)
                {
                    value = e.value;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>Tests if this dictionary maps no keys to values.</summary>
        /// <returns> true if this dictionary maps no keys to values; 
        /// false otherwise.</returns>
        public bool IsEmpty()
        {
            return 0 == count;
        }

        /// <summary>Returns the value to which the key is mapped in this
        /// dictionary.</summary>
        /// <returns> the value to which the key is mapped in this
        /// dictionary.</returns>
        public TValue this[int key]
        {
            // A missing key yields default(TValue), not an exception, so absence cannot be told
            // apart from a stored default; use TryGetValue when that matters.
            get
            {
                Entry[] intMap = table;
                int hash = key;
                int index = (hash & int.MaxValue) % capacity;
                for (Entry e = intMap[index]; e != null; e = e.next)
                {
                    if (e.hash == hash && e.key == key)
                    {
                        return e.value;
                    }
                }

                return default(TValue);
            }
            // Replaces the value of an existing key in place; only a new key counts toward the
            // threshold or rehashes.
            set
            {
                Entry[] intMap = table;
                int hash = key;
                int index = (hash & int.MaxValue) % capacity;
                for (Entry e = intMap[index]; e != null; e = e.next)
                {
                    if (e.hash == hash && e.key == key)
                    {
                        e.value = value;
                        ResetCollectionPropertyCache();
                        return;
                    }
                }

                // Add the intMapping if the count is equal or larger than
                // the threshold
                if (count >= threshold)
                {
                    // Rehash the table if the count exceeds the threshold 
                    Rehash();

                    // Now when you added the stuff you need to recalculate the
                    // destination index
                    this[key] = value; // calls itself again when the load is raised
                    return;
                }
                else
                {

                    // Insert the intMapping in the linked List
                    Entry entry = new Entry();
                    entry.hash = hash;
                    entry.key = key;
                    entry.value = value;
                    // New entries go to the head of their chain, so the newest entry in a bucket
                    // is enumerated first.
                    entry.next = intMap[index];
                    intMap[index] = entry;
                    count++;
                    ResetCollectionPropertyCache();
                    return;
                }
            }
        }

        /// <summary>Returns true if this dictionary contains the
        /// specified key.</summary>
        /// <returns> true if this dictionary contains the
        /// specified key.</returns>
        public bool Contains(int key)
        {
            Entry[] intMap = table;
            int hash = key;
            int index = (hash & int.MaxValue) % capacity;
            for (Entry e = intMap[index]; e != null; e = e.next)
            {
                if (e.hash == hash && e.key == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Returns true if this dictionary contains the
        /// specified key.</summary>
        /// <returns> true if this dictionary contains the
        /// specified key.</returns>
        public bool ContainsKey(int key)
        {
            Entry[] intMap = table;
            int hash = key;
            int index = (hash & int.MaxValue) % capacity;
            for (Entry e = intMap[index]; e != null; e = e.next)
            {
                if (e.hash == hash && e.key == key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Returns true if this dictionary maps one or intMappings keys to this
        /// value.</summary>
        /// <returns> true if this dictionary maps one or intMappings keys to this
        /// value.</returns>
        public bool ContainsValue(TValue value)
        {
            Entry[] intMap = table;
            int i = intMap.Length;
            while (i-- > 0)
            {
                for (Entry e = intMap[i]; e != null; e = e.next)
                {
                    if (EqualityComparer<TValue>.Default.Equals(e.value, value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Maps the specified key to the specified value in this dictionary.</summary>
        public void Add(int key, TValue value)
        {
            Entry[] intMap = table;
            int hash = key;
            int index = (hash & int.MaxValue) % capacity;

            // See if we already have this intMap key/value
            for (Entry e = intMap[index]; e != null; e = e.next)
            {
                // The duplicate check runs before any growth, so a repeated key is reported
                // without resizing the table.
                if (e.hash == hash && e.key == key)
                {
                    // publish the duplicate with key information
                    DuplicateKeyException.Publish(key); 
                }
            }

            // Add the intMapping if the count is equal or larger than
            // the threshold
            if (count >= threshold)
            {
                // Rehash the table if the count exceeds the threshold 
                Rehash();

                // Now when you added the stuff you need to recalculate the
                // destination index
                this[key] = value; // calls itself again when the load is raised
                return;
            }

            // Insert the intMapping in the linked List
            Entry entry = new Entry();
            entry.hash = hash;
            entry.key = key;
            entry.value = value;
            entry.next = intMap[index];
            intMap[index] = entry;
            // The counter indicates the number of intMappings we have in the list
            count++;

            ResetCollectionPropertyCache();
            return;
        }

        /// <summary>Removes the intMapping and its value for this key. </summary>
        public void Remove(int key)
        {
            Entry[] intMap = table;
            int hash = key;
            int index = (hash & int.MaxValue) % capacity;


            // prev tracks the predecessor so the match can be unlinked; a head match updates the
            // bucket slot instead.
            for (Entry e = intMap[index], prev = null; e != null; e = e.next)
            {
                // Loop through intMap checking the hash value first for speed
                // then the keys.
                if (e.hash == hash && e.key == key)
                {
                    if (prev != null)
                    {
                        prev.next = e.next;
                    }
                    else
                    {
                        intMap[index] = e.next;
                    }
                    count--;
                    break;
                }
                prev = e;
            }
            // Runs whether or not the key was found, so removing an absent key still drops the
            // Keys and Values caches.
            ResetCollectionPropertyCache();
            return;
        }

        /// <summary>Clears this dictionary so that it contains no keys.</summary>
        public void Clear()
        {
            // Only the bucket slots are emptied; capacity and threshold stay as they were grown.
            Array.Clear(table, 0, capacity);
            // Reset the counters
            // Keep the capacity
            count = 0;
            ResetCollectionPropertyCache();
        }

        /// <summary>
        /// Overwrites the target's whole state, including its capacity. Entries are copied but
        /// values are shared, so reference-type values stay aliased between the two dictionaries.
        /// </summary>
        public void CopyTo(IntDictionary<TValue> target)
        {
            target.count = count;
            target.loadFactor = loadFactor;
            target.threshold = threshold;
            target.table = new IntDictionary<TValue>.Entry[table.Length];  // be careful to use the same type
            target.capacity = capacity;

            // internal copy
            for (int i = table.Length; i-- > 0; )
            {
                // Each Entry.Clone copies its whole chain recursively, so one call copies a full
                // bucket.
                target.table[i] = (table[i] != null) ? table[i].Clone() : null;
            }
            target.ResetCollectionPropertyCache();
        }

        // <summary>
        // redim
        // </summary>
        protected void Rehash()
        {
            int oldCapacity = table.Length;
            Entry[] oldIntMap = table;

            // grow fast while the table is small and slower when it is large
            int newCapacity;
            // 101 grows to 203, 2000 grows to 3001, and 10000 grows to 12001.
            if (oldCapacity < 1000)
            {
                newCapacity = oldCapacity * 2 + 1;
            }
            else if (oldCapacity < 5000)
            {
                newCapacity = (int)(oldCapacity * 1.5) + 1;
            }
            else
            {
                newCapacity = (int)(oldCapacity * 1.2) + 1;
            }

            Entry[] newIntMap = new Entry[newCapacity];
            // The threshold is recomputed from the new capacity, e.g. 203 * 0.75 = 152.
            threshold = (int)(newCapacity * loadFactor);
            table = newIntMap;
            capacity = table.Length;

            // The existing Entry objects are relinked into the new buckets rather than copied;
            // each index is recomputed because it depends on capacity.
            for (int i = oldCapacity; i-- > 0; )
            {
                for (Entry old = oldIntMap[i]; old != null; )
                {
                    Entry e = old;
                    old = old.next;

                    int index = (e.hash & int.MaxValue) % newCapacity;
                    e.next = newIntMap[index];
                    newIntMap[index] = e;
                }
            }
        }
        #endregion

        #region ICollection members
        // the IDictionary interface members
        void System.Collections.IDictionary.Add(object key, object value)
        {
            this.Add((int)key, (TValue)value);
        }

        void System.Collections.IDictionary.Clear()
        {
            this.Clear();
        }

        bool System.Collections.IDictionary.Contains(object key)
        {
            return this.Contains((int)key);
        }

        IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()
        {
            // The enumerator holds the bucket array as it is now. A later rehash swaps in a new
            // array, while entries relinked from the old one can still redirect an iteration in
            // progress.
            return new IntDictionaryEnumerator(table);
        }

        bool System.Collections.IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool System.Collections.IDictionary.IsReadOnly
        {
            get { return false; }
        }

        System.Collections.ICollection System.Collections.IDictionary.Keys
        {
            get { return this.KeysPrivate().ToArray(); }
        }

        System.Collections.ICollection System.Collections.IDictionary.Values
        {
            get { return this.GetValues().ToArray(); }
        }

        void System.Collections.IDictionary.Remove(object key)
        {
            this.Remove((int)key);
        }

        object System.Collections.IDictionary.this[object key]
        {
            get
            {
                return this[(int)key];
            }
            set
            {
                this[(int)key] = (TValue)value;
            }
        }

        // the ICollection members
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            for (int i = table.Length; i-- > 0; )
            {
                for (Entry entry = table[i]; entry != null; entry = entry.next)
                {
                    // Each pair is written as a DictionaryEntry; the array must have room from
                    // index onward for Count items.
                    array.SetValue(new DictionaryEntry(entry.key, entry.value), index++);
                }
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                return false;
            }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return locker; }
        }

        // the IEnumerable members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new IntDictionaryEnumerator(table);
        }
        #endregion

        #region Class Entry

        private sealed class Entry
        {
            internal int hash;
            internal int key;
            internal TValue value;
            internal Entry next;

#pragma warning disable 618
            /// <summary>
            /// The copy recurses once per chained entry, so stack depth grows with bucket chain
            /// length.
            /// </summary>
            internal Entry Clone()
            {
                Entry entry = new Entry();
                entry.hash = hash;
                entry.key = key;
                entry.value = value;
                entry.next = (next != null) ? next.Clone() : null;
                return entry;
            }
#pragma warning restore
        }
        #endregion

        #region IDictionaryEnumerator for both implicit and explicit IEnumerable implementatinos

        // we need stateful wrappers for the two enumerator interfaces
        private sealed class IntDictionaryEnumerator : IDictionaryEnumerator
        {
            internal IntDictionaryEnumerator(Entry[] contents)
            {
                data = contents;
                // Starts past the end because MoveNext walks the buckets downward, decrementing
                // before each read.
                wrappedIndex = data.Length;
            }

            #region IDictionaryEnumerator
            public DictionaryEntry Entry
            {
                get { return entry; }
            }

            public object Key
            {
                get { return entry.Key; }
            }

            public object Value
            {
                get { return entry.Value; }
            }
            #endregion

            #region IEnumerator
            public object Current
            {
                get { return entry; }
            }

            public bool MoveNext()
            {
                // current not assigned yet
                if (currentEntry == null)
                {
                    int tabIndex;

                    do
                    {
                        tabIndex = wrappedIndex;
                        --wrappedIndex;

                        // tabIndex holds the value before the decrement; zero means bucket 0 has
                        // already been read and no buckets remain.
                        if (tabIndex <= 0)
                        {
                            break;
                        }
                        currentEntry = data[wrappedIndex];
                    } while (currentEntry == null);  // find next non-empty bucket
                }

                if (currentEntry != null)
                {
                    Entry currentSlotEntry = currentEntry;
                    currentEntry = currentSlotEntry.next;
                    // A fresh DictionaryEntry is made for each step, so Current, Key and Value all
                    // describe the entry just passed.
                    this.entry = new DictionaryEntry(currentSlotEntry.key, currentSlotEntry.value);
                    return true;
                }

                return false;
            }

            public void Reset()
            {
                wrappedIndex = data.Length;
                currentEntry = null;
            }
            #endregion

            #region Local implementation
            private Entry[] data;
            private int wrappedIndex;
            private Entry currentEntry;
            // entry wrapper cache
            private DictionaryEntry entry = new DictionaryEntry();
            #endregion

        }
        #endregion
    } // end IntDictionary class
} // end collections namespace
