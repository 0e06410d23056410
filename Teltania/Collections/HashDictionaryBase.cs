/*
 * Implements a hash map by separate chaining: an array of buckets, each the head of a singly
 * linked list of Entry nodes that keep their key's hash code. A key's bucket is its hash with the
 * sign bit cleared, modulo the bucket count. When an insert finds numEntries at loadSize, Rehash
 * grows the array and the insert is retried. Key and value lists are built on demand, cached, and
 * dropped by OnPossibleDataChange after writes. The untyped Teltania and System.Collections
 * interfaces cast their arguments and forward to the generic members, and Clone pairs
 * OnCreateNewInstance with CopyTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Teltania.Exceptions;
using Teltania.Text;

namespace Teltania.Collections
{
    public class HashDictionaryBase<TKey, TValue> : 
		ILookup<TKey, TValue>, 
		IDictionary<TKey, TValue>, 
		System.Collections.ICollection, 
		System.Collections.IDictionary,
		IDictionary,
		ILookup,
		IHaveChildren,
		IHaveEditableChildren
    {
        /// <summary>
        /// Exposed only as ICollection.SyncRoot; no member of this class locks on it.
        /// </summary>
        readonly object lockObject = new object();
        int hashSize;
        float loadFactor;
        /// <summary>
        /// Entry count at which the next new key triggers Rehash: (int)(bucket count × loadFactor),
        /// e.g. 101 × 0.75 = 75.75 → 75.
        /// </summary>
        int loadSize;
        int numEntries;
        /// <summary>
        /// Bucket heads; each new entry is pushed onto the front of its chain.
        /// </summary>
        Entry[] entries;
        ICollection<TKey> keyList;
        ICollection<TValue> valueList;

        #region Constructors
        /// <summary>
        /// A non-positive capacity or load factor throws ArgumentException. With capacity 10 and
        /// factor 0.75, loadSize is 7, so adding an eighth distinct key first grows the table.
        /// </summary>
        public HashDictionaryBase(int initialCapacity, float loadFactor)
        {
            if (initialCapacity <= 0 || loadFactor <= 0.0)
                throw new ArgumentException();
            this.loadFactor = loadFactor;
            entries = new Entry[initialCapacity];
            hashSize = initialCapacity;
            loadSize = (int)(initialCapacity * loadFactor);
        }

        public HashDictionaryBase(int initialCapacity) : this(initialCapacity, 0.75f)
        { }

        public HashDictionaryBase() : this(101, 0.75f)
        { }

        /// <summary>
        /// Clone creates its target here, and CopyTo then replaces the target's table, so capacity
        /// only sizes an array that is discarded. Subclasses override it so Clone returns their own
        /// type.
        /// </summary>
        protected virtual HashDictionaryBase<TKey, TValue> OnCreateNewInstance(int capacity) => 
			new HashDictionaryBase<TKey, TValue>(capacity);

		private void OnPossibleDataChange()
		{
			keyList = null;
			valueList = null;
		}

		#endregion

		#region ILookup Members

		/// <summary>
		/// Returns the same cached list instance as the generic Keys property; the cast holds
		/// because GetKeys stores a List&lt;TKey&gt;.
		/// </summary>
		ICollection ILookup.Keys => (List<TKey>)GetKeys();
		/// <summary>
		/// Untyped members cast the key to TKey before the typed lookup, so a key of another type
		/// fails at the cast.
		/// </summary>
		object ILookup.this[object key] => this[(TKey)key];
		bool ILookup.ContainsKey(object key) => ContainsKey((TKey)key);
		bool ILookup.TryGetValue(object key, out object value)
		{
			TValue tmp;
			bool result = TryGetValue((TKey)key, out tmp);
			value = tmp;
			return result;
		}

		#endregion

		#region IDictionary Members

		object IDictionary.this[object key]
		{
			get => this[(TKey)key];
			set { this[(TKey)key] = (TValue)value; OnPossibleDataChange(); }
		}

		void IDictionary.Add(object key, object value) => Add((TKey)key, (TValue)value);
		void IDictionary.Remove(object key) => Remove((TKey)key);

		#endregion

		#region IDictionary<TKey,TValue> Members

		public ICollection<TKey> Keys => GetKeys();

		public ICollection<TValue> Values => GetValues();

		public int Count => numEntries;

		/// <summary>
		/// CopyTo clones every Entry, so the two tables can change independently; reference-type
		/// keys and values are still the same objects in both.
		/// </summary>
		ILookup<TKey, TValue> ILookup<TKey, TValue>.Clone()
		{
			HashDictionaryBase<TKey, TValue> target = OnCreateNewInstance(hashSize);
            CopyTo(target);
            return target;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            Entry[] tab = entries;
            // A null reference key throws NullReferenceException here; the same holds for every
            // typed member that hashes the key.
            int hash = key.GetHashCode();
            // Masking clears the sign bit so the modulo is never negative: hash −7 becomes
            // 2147483641, and 2147483641 % 101 = 27.
            int index = (hash & 0x7FFFFFFF) % hashSize;
            for (Entry entry = tab[index]; entry != null; entry = entry.next)
            {
                // Entries match on the stored hash code, then on the key itself.
                if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                {
                    value = entry.Value;
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }

        public bool IsEmpty() => numEntries == 0;

        /// <summary>
        /// A missing key yields default(TValue) instead of throwing, so a stored default value and
        /// an absent key look the same; TryGetValue tells them apart.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                Entry[] tab = entries;
                int hash = key.GetHashCode();
                int index = (hash & 0x7FFFFFFF) % hashSize;
                for (Entry entry = tab[index]; entry != null; entry = entry.next)
                {
                    if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                    {
                        return entry.Value;
                    }
                }
                return default(TValue);
            }
            // Overwrites the value when the key exists; otherwise inserts it, growing the table
            // first if numEntries has reached loadSize.
            set
            {
                Entry[] tab = entries;
                int hash = key.GetHashCode();
                int index = (hash & 0x7FFFFFFF) % hashSize;
                for (Entry entry = tab[index]; entry != null; entry = entry.next)
                {
                    if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                    {
                        entry.Value = value;
                        OnPossibleDataChange();
                        return;
                    }
                }
                if (numEntries >= loadSize)
                {
                    Rehash();
                    // tab and index were computed for the old array, so the insert restarts
                    // through the setter to land in the new one.
                    this[key] = value;
                    return;
                }
                Entry temp = new Entry();
                temp.Hash = hash;
                temp.Value = value;
                temp.Key = key;
                temp.next = tab[index];
                tab[index] = temp;
                numEntries++;
				OnPossibleDataChange();
			}
        }

        public bool Contains(TKey key)
        {
            Entry[] tab = entries;
            int hash = key.GetHashCode();
            int index = (hash & 0x7FFFFFFF) % hashSize;
            for (Entry entry = tab[index]; entry != null; entry = entry.next)
            {
                if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            Entry[] tab = entries;
            int hash = key.GetHashCode();
            int index = (hash & 0x7FFFFFFF) % hashSize;
            for (Entry entry = tab[index]; entry != null; entry = entry.next)
            {
                if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Full scan of every bucket; a null stored value matches a null argument.
        /// </summary>
        public bool ContainsValue(TValue value)
        {
            var tab = entries;
            int cnt = tab.Length;
            while (cnt-- > 0)
            {
                for (var entry = tab[cnt]; entry != null; entry = entry.next)
                {
                    if (EqualityComparer<TValue>.Default.Equals(entry.Value, value))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the indexer, a match on an existing key is reported through
        /// DuplicateKeyException.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Entry[] tab = entries;
            int hash = key.GetHashCode();
            int index = (hash & 0x7FFFFFFF) % hashSize;
            for (Entry entry = tab[index]; entry != null; entry = entry.next)
            {
                if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
                {
                    DuplicateKeyException.Publish(key);
                }
            }
            if (numEntries >= loadSize)
            {
                // After growing, the insert goes through the indexer setter, which recomputes the
                // bucket for the new size.
                Rehash();
                this[key] = value;
                return;
            }
            Entry temp = new Entry();
            temp.Hash = hash;
            temp.Value = value;
            temp.Key = key;
            temp.next = tab[index];
            tab[index] = temp;
            numEntries++;
			OnPossibleDataChange();
		}

		/// <summary>
		/// Unlinks only the first matching entry; a missing key changes nothing but still drops the
		/// cached lists.
		/// </summary>
		public void Remove(TKey key)
		{
			Entry[] tab = entries;
			int hash = key.GetHashCode();
			int index = (hash & 0x7FFFFFFF) % hashSize;
			Entry entry = tab[index];
			for (Entry prev = null; entry != null; prev = entry, entry = entry.next)
			{
				if (entry.Hash == hash && EqualityComparer<TKey>.Default.Equals(entry.Key, key))
				{
					if (prev != null)
					{
						prev.next = entry.next;
					}
					else
					{
						tab[index] = entry.next;
					}
					numEntries--;
					break;
				}
			}
			OnPossibleDataChange();
		}

		/// <summary>
		/// Empties every bucket but keeps the array size and loadSize. On an already empty
		/// dictionary it does nothing, not even drop the caches.
		/// </summary>
		public void Clear()
		{
			if (numEntries > 0)
			{
				Array.Clear(entries, 0, hashSize);
				numEntries = 0;
				OnPossibleDataChange();
			}
		}

		/// <summary>
		/// Overwrites all of the target's state with a same-sized table whose chains are cloned
		/// node by node through Entry.Clone; the target's previous entries are discarded.
		/// </summary>
		public void CopyTo(HashDictionaryBase<TKey, TValue> target)
		{
			target.numEntries = numEntries;
			target.loadFactor = loadFactor;
			target.loadSize = loadSize;
			target.entries = new Entry[entries.Length];
			target.hashSize = hashSize;
			int i = entries.Length;
			while (i-- > 0)
				target.entries[i] = entries[i] != null ? entries[i].Clone() : null;
			target.OnPossibleDataChange();
		}

		#endregion

		#region IHaveChildren

		/// <summary>
		/// Children can be counted but not fetched or located by index; both lookups throw
		/// NotSupportedException.
		/// </summary>
		int IHaveChildren.ChildrenCount => Count;

		Object IHaveChildren.GetChild(int childIndex) => throw new NotSupportedException();

		int IHaveChildren.GetChildIndex(Object child) => throw new NotSupportedException();

		#endregion

		#region IHaveEditableChildren

		void IHaveEditableChildren.RemoveAllChildren() => Clear();

		/// <summary>
		/// Accepts a KeyValueItem or a DictionaryEntry and stores it through the indexer, so an
		/// existing key is overwritten rather than reported. Any other type, including null, goes
		/// to UnexpectedTypeException.Publish. The result is -1 whichever branch runs.
		/// </summary>
		int IHaveEditableChildren.AddChild(Object child)
		{
			if (child is KeyValueItem)
			{
				var kvp = (KeyValueItem)child;
				this[(TKey)kvp.Key] = (TValue)kvp.Value;
			}
			else if (child is DictionaryEntry)
			{
                var de = (DictionaryEntry)child;
                this[(TKey)de.Key] = (TValue)de.Value;
			} 
			else
			{
				Teltania.Net.UnexpectedTypeException.Publish(this, typeof(KeyValueItem), child?.GetType());
			}
			return -1;
		}

		/// <summary>
		/// Removing a child is reported through UnsupportedException.Publish in both overloads, by
		/// index or by object.
		/// </summary>
		void IHaveEditableChildren.RemoveChild(int childIndex)
		{
			UnsupportedException.Publish(this, S._585f2bit, null);
		}

		void IHaveEditableChildren.RemoveChild(object child)
		{
			UnsupportedException.Publish(this, S._585f2bit, null);
		}

		#endregion

		#region Support Methods

		/// <summary>
		/// Builds an array of exactly numEntries keys by walking the buckets from the highest index
		/// down and each chain from head to tail, then caches it as a list. For buckets [A, empty,
		/// B→C] the order is B, C, A.
		/// </summary>
		ICollection<TKey> GetKeys()
		{
			if (keyList != null)
				return keyList;

			TKey[] keys = new TKey[numEntries];
			int i = 0;
			int index = entries.Length;
			Entry entry = null;
			while (true)
			{
				if (entry == null)
					while ((index-- > 0) && ((entry = entries[index]) == null));
				if (entry == null)
					break;
				Entry e = entry;
				entry = e.next;
				keys[i++] = e.Key;
			}

			ICollection<TKey> list = new List<TKey>(keys);
			keyList = list;
			return list;
		}

        /// <summary>
        /// Uses the same walk as GetKeys, so lists built from one unchanged table hold each value
        /// at the same position as its key.
        /// </summary>
        public ICollection<TValue> GetValues()
        {
            if (valueList != null)
                return valueList;

            TValue[] values = new TValue[numEntries];
            int i = 0;
            int index = entries.Length;
            Entry entry = null;
            while (true)
            {
                if (entry == null)
                    while ((index-- > 0) && ((entry = entries[index]) == null)) ;
                if (entry == null)
                    break;
                Entry e = entry;
                entry = e.next;
                values[i++] = e.Value;
            }

            ICollection<TValue> list = new List<TValue>(values);
            valueList = list;
            return list;
        }

		#endregion

		#region Sizing Methods

		/// <summary>
		/// Grows the bucket count to 2n+1 below 1000, to 1.5n+1 below 5000 and to 1.2n+1 beyond:
		/// 101 → 203 → 407 → 815 → 1631 → 2447. Existing Entry nodes are relinked into the new
		/// array, not copied.
		/// </summary>
		protected void Rehash()
		{
			int oldHashSize = entries.Length;
			Entry[] oldEntries = entries;
			int newHashSize;

			if (oldHashSize < 1000)
				newHashSize = (oldHashSize * 2) + 1;
			else if (oldHashSize < 5000)
				newHashSize = (int)(oldHashSize * 1.5) + 1;
			else
				newHashSize = (int)(oldHashSize * 1.2) + 1;

			Entry[] newEntries = new Entry[newHashSize];
			// loadSize follows the new size, e.g. 203 × 0.75 → 152. hashSize is updated so later
			// lookups use the new modulus.
			loadSize = (int)(newHashSize * loadFactor);
			entries = newEntries;
			hashSize = entries.Length;

			int index = oldHashSize;
			while (index-- > 0)
			{
				Entry oldEntry = oldEntries[index];
				while (oldEntry != null)
				{
					Entry e = oldEntry;
					oldEntry = oldEntry.next;
					// The stored Hash is reused, so GetHashCode is not called again while
					// rehashing.
					int newIndex = (e.Hash & 0x7FFFFFFF) % newHashSize;
					e.next = newEntries[newIndex];
					newEntries[newIndex] = e;
				}
			}
		}
		#endregion

		#region IHashCollection members

		void System.Collections.IDictionary.Add(object key, object value) => Add((TKey)key, (TValue)value);

		void System.Collections.IDictionary.Clear() => Clear();

		bool System.Collections.IDictionary.Contains(object key) => Contains((TKey)key);

		System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator() => new HashDictionaryEnumerator(entries);

		bool System.Collections.IDictionary.IsFixedSize => false;

		bool System.Collections.IDictionary.IsReadOnly => false;

		System.Collections.ICollection System.Collections.IDictionary.Keys => GetKeys().ToArray();

		System.Collections.ICollection System.Collections.IDictionary.Values => GetValues().ToArray();

		void System.Collections.IDictionary.Remove(object key) => Remove((TKey)key);

		object System.Collections.IDictionary.this[object key]
		{
			get => this[(TKey)key];
			set => this[(TKey)key] = (TValue)value;
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Writes one DictionaryEntry per pair, starting at index; Array.SetValue throws if the
		/// array is too short or of an incompatible element type.
		/// </summary>
		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			var enumerator = new HashDictionaryEnumerator(entries);
			while (enumerator.MoveNext())
				array.SetValue(enumerator.Entry, index++);
		}

		bool System.Collections.ICollection.IsSynchronized => false;

		object System.Collections.ICollection.SyncRoot => lockObject;

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => new HashDictionaryEnumerator(entries);

		#endregion

		#region Nested Types

		/// <summary>
		/// Chain node; Hash is stored so lookups compare it before calling Equals, and Rehash can
		/// place the node without hashing the key again.
		/// </summary>
		private sealed class Entry
		{
			public int Hash;
			public TKey Key;
			public TValue Value;
			public Entry next;

			/// <summary>
			/// Copies this node and, recursively, the rest of its chain; the recursion depth equals
			/// the chain length.
			/// </summary>
			internal Entry Clone()
			{
				Entry result = new Entry();
				result.Hash = Hash;
				result.Key = Key;
				result.Value = Value;
				result.next = next != null ? next.Clone() : null;
				return result;
			}
		}

		/// <summary>
		/// Yields DictionaryEntry pairs in GetKeys order. Entry, Key, Value and Current report the
		/// last pair produced, or an empty DictionaryEntry before the first MoveNext.
		/// </summary>
		private sealed class HashDictionaryEnumerator : System.Collections.IDictionaryEnumerator
		{
			readonly Entry[] table;
			int index;
			Entry current;
			DictionaryEntry entry;

			internal HashDictionaryEnumerator(Entry[] table)
			{
				entry = default(DictionaryEntry);
				this.table = table;
				index = table.Length;
			}

			public DictionaryEntry Entry => entry;

			public object Key => entry.Key;

			public object Value => entry.Value;

			public object Current => entry;

			/// <summary>
			/// Continues the current chain, otherwise moves down to the next non-empty bucket; once
			/// index drops below zero, every later call returns false.
			/// </summary>
			public bool MoveNext()
			{
				if (current == null)
					while ((index-- > 0) && ((current = table[index]) == null)) ;
				if (current != null)
				{
					Entry e = current;
					current = e.next;
					entry = new DictionaryEntry(e.Key, e.Value);
					return true;
				}
				return false;
			}

			public void Reset()
			{
				index = table.Length;
				current = null;
			}
		}

		#endregion
    }
}
