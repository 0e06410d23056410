/*
 * Keeps items in the first count slots of an array that doubles when full, and keeps the unused
 * slots at their default value. Insert, RemoveAt and Clear are the only methods that change count,
 * and Add and the AddRange overloads go through Insert. Insert and RemoveAt call the OnItemAdded
 * and OnItemRemoved hooks after the array has changed. OnClone asks the virtual
 * OnCreateNewInstance for the new object, so a subclass that overrides it gets copies of its own
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Teltania.Collections
{
    /// <summary>
    /// Array-backed list; the array doubles when it is full. Subclasses get hooks for added and
    /// removed items and choose the type that Clone creates.
    /// </summary>
    public class ListBase<TValue> : IList<TValue>, ICollection
    {
        /// <summary>
        /// Slots from count up to the array length are unused and hold default values.
        /// </summary>
        private TValue[] items;
        private int count;

        public ListBase()
            : this(4)
        {
        }

        public ListBase(int capacity)
        {
            // A capacity of zero or less falls back to 4, so Insert's doubling never starts from
            // an empty array.
            this.items = new TValue[capacity > 0 ? capacity : 4];
        }

        public ListBase(TValue[] items)
            : this(items.Length)
        {
            this.AddRange(items);
        }

        public ListBase(ICollection<TValue> items)
            : this(items.Count)
        {
            this.AddRange(items);
        }

        /// <summary>
        /// Lets subclasses make Clone return their own type.
        /// </summary>
        protected virtual ListBase<TValue> OnCreateNewInstance(int capacity)
        {
            return new ListBase<TValue>(capacity);
        }

        /// <summary>
        /// Shallow copy: the items are shared, the array is not.
        /// </summary>
        protected ListBase<TValue> OnClone()
        {
            // With count 0, the capacity passed is 0 and the constructor raises it to 4.
            ListBase<TValue> result = this.OnCreateNewInstance(this.count);
            result.AddRange(this.ToArray());
            return result;
        }

        protected virtual void OnItemAdded(TValue item)
        {
        }

        protected virtual void OnItemRemoved(TValue item)
        {
        }

        public int Count
        {
            get { return this.count; }
        }

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= this.count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return this.items[index];
            }
            set
            {
                if (index < 0 || index >= this.count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // Replacing an item calls neither OnItemAdded nor OnItemRemoved.
                this.items[index] = value;
            }
        }

        object ICollection.this[int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Returns the index of the added value.
        /// </summary>
        public int Add(TValue value)
        {
            this.Insert(this.count, value);
            // Insert has already raised count, so the new item sits at count - 1.
            return this.count - 1;
        }

        public void AddRange(ICollection<TValue> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                this.Add(items[i]);
            }
        }

        public void AddRange(TValue[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                this.Add(items[i]);
            }
        }

        public void Insert(int index, TValue value)
        {
            // index may equal count, which appends.
            if (index < 0 || index > this.count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (this.count == this.items.Length)
            {
                // Example: a capacity of 4 with 4 items grows to 8 before the shift below.
                Array.Resize(ref this.items, this.items.Length * 2);
            }

            // Moves the count - index items at and after index one slot right. When appending,
            // this moves nothing.
            Array.Copy(this.items, index, this.items, index + 1, this.count - index);
            this.items[index] = value;
            this.count++;
            this.OnItemAdded(value);
        }

        public bool Remove(TValue value)
        {
            // An absent value gives IndexOf -1, which RemoveAt answers with false.
            return this.RemoveAt(this.IndexOf(value));
        }

        /// <summary>
        /// Returns false for an index outside the list.
        /// </summary>
        public bool RemoveAt(int index)
        {
            if (index < 0 || index >= this.count)
            {
                return false;
            }

            TValue item = this.items[index];
            this.count--;
            // After the decrement, count - index is the number of items after the removed one, and
            // they shift one slot left.
            Array.Copy(this.items, index + 1, this.items, index, this.count - index);
            // Resets the vacated last slot so that the array holds no stale item.
            this.items[this.count] = default(TValue);
            this.OnItemRemoved(item);
            return true;
        }

        public void Clear()
        {
            // Resets the slots but calls OnItemRemoved for none of the items.
            Array.Clear(this.items, 0, this.count);
            this.count = 0;
        }

        public int IndexOf(TValue value)
        {
            // The search stops at count, so unused slots never match.
            return Array.IndexOf(this.items, value, 0, this.count);
        }

        public bool Contains(TValue value)
        {
            return this.IndexOf(value) >= 0;
        }

        public void CopyTo(TValue[] array, int arrayIndex)
        {
            Array.Copy(this.items, 0, array, arrayIndex, this.count);
        }

        public TValue[] ToArray()
        {
            TValue[] result = new TValue[this.count];
            this.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Sorts the items by their default comparer.
        /// </summary>
        public void Sort()
        {
            // Sorts only the used slots, so default values past count are left out.
            Array.Sort(this.items, 0, this.count);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < this.count; i++)
            {
                yield return this.items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
