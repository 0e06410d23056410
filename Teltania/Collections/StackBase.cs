using System;

namespace Teltania.Collections
{
    /// <summary>
    /// Last-in, first-out stack over a list. Index 0 is the bottom (First), Count - 1 the top
    /// (Last), so indexing walks the items in the order they were pushed.
    /// </summary>
    public class StackBase<TValue> : IStack<TValue>
    {
        private List<TValue> items;

        public StackBase()
        {
            this.items = new List<TValue>();
        }

        public StackBase(int capacity)
        {
            this.items = new List<TValue>(capacity);
        }

        /// <summary>
        /// Lets subclasses make Clone return their own type.
        /// </summary>
        protected virtual StackBase<TValue> OnCreateNewInstance(int capacity)
        {
            return new StackBase<TValue>(capacity);
        }

        /// <summary>
        /// Shallow copy holding the same items in the same order.
        /// </summary>
        public StackBase<TValue> Clone()
        {
            StackBase<TValue> result = this.OnCreateNewInstance(this.Count);
            result.PushRange(this.items);
            return result;
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public TValue this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        public TValue First
        {
            get { return this.items[0]; }
        }

        public TValue Last
        {
            get { return this.items[this.items.Count - 1]; }
        }

        public void Push(TValue item)
        {
            this.items.Add(item);
        }

        public void PushRange(ICollection<TValue> items)
        {
            this.items.AddRange(items);
        }

        public TValue Pop()
        {
            TValue item = this.Peek();
            this.items.RemoveAt(this.items.Count - 1);
            return item;
        }

        /// <summary>
        /// Throws InvalidOperationException when the stack is empty.
        /// </summary>
        public TValue Peek()
        {
            if (this.items.Count == 0)
            {
                throw new InvalidOperationException();
            }

            return this.Last;
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public int IndexOf(TValue item)
        {
            return this.items.IndexOf(item);
        }
    }
}
