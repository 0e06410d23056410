using System.Linq;
using System.Threading;

namespace Teltania.Collections
{
    /// <summary>
    /// This is a linked queue with a leading dummy node. top always points at the dummy node, and
    /// the first real item is top.next.
    /// </summary>
    public class ConcurrentQueue<TValue>: IConcurrentQueue<TValue>
    {
        class QueueElement<TElement>
        {
            public QueueElement<TElement> next;
            public TElement item;
        }

        private QueueElement<TValue> top;
        private QueueElement<TValue> bottom;
        private int size;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentQueue&lt;TValue&gt;"/> class.
        /// </summary>
        public ConcurrentQueue()
        {
            // The queue starts with top and bottom on the same dummy node, which is the empty
            // state.
            this.top = new QueueElement<TValue>();
            this.bottom = this.top;
        }

        /// <summary>
        /// Called when an item is added to the queue.
        /// </summary>
        /// <param name="item">The item that has been added.</param>
        protected virtual void OnItemAdded(TValue item)
        {
        }

        /// <summary>
        /// Called when an item is removed from the queue.
        /// </summary>
        /// <param name="item">The item that has been removed.</param>
        protected virtual void OnItemRemoved(TValue item)
        {
        }

        /// <summary>
        /// Gets the number of items in the queue.
        /// </summary>
        /// <value>
        /// The queue item count.
        /// </value>
        public int Count
        {
            get
            {
                // size is updated after the link changes, so Count can briefly differ from the
                // real number of items.
                return this.size;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this queue is empty.
        /// </summary>
        /// <value>
        /// <b>true</b> if this queue is empty; otherwise <b>false</b>.
        /// </value>
        public bool IsEmpty
        {
            get
            {
                // Emptiness is read from the links, not from size.
                return this.top.next == null;
            }
        }

        /// <summary>
        /// Adds a new item to the bottom of the queue.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Enqueue(TValue item)
        {
            QueueElement<TValue> oldBottom = null;
            QueueElement<TValue> oldBottomNext = null;
            QueueElement<TValue> newBottom = new QueueElement<TValue>();
            newBottom.item = item;

            bool quit = false;
            while (!quit)
            {
                oldBottom = this.bottom;
                oldBottomNext = oldBottom.next;

                // Did bottom change between getting local values ?
                if (this.bottom == oldBottom)
                {
                    // Is the bottom still the last element ?
                    if (oldBottomNext == null)
                    {
                        // The new node is linked only if bottom still has no successor. A failed
                        // exchange leaves quit false and the loop retries.
                        quit = Interlocked.CompareExchange(ref this.bottom.next, newBottom, null) == null;
                    }
                    else
                    {
                        // No, some other thread already inserted it. We need to move the bottom reference
                        // forward.
                        Interlocked.CompareExchange(ref this.bottom, oldBottomNext, oldBottom);
                    }
                }
            }

            // Since we've already inserted newBottom, we no longer care if someone else updates the bottom. So, 
            // we can ignore the return value.
            Interlocked.CompareExchange(ref this.bottom, newBottom, oldBottom);
            Interlocked.Increment(ref this.size);
            this.OnItemAdded(item);
        }

        /// <summary>
        /// Attempts to remove the top item of the queue.
        /// </summary>
        /// <param name="result">The value that has been removed or the default value if the
        /// queue is empty.</param>
        /// <returns>
        /// <b>true</b> if the item has been removed from the queue otherwise <b>false</b>.
        /// </returns>
        public bool TryDequeue(out TValue result)
        {
            // An empty queue returns false and leaves result at its default.
            result = default(TValue);
            
            QueueElement<TValue> oldTop = null;
            bool quit = false;
            while (!quit)
            {
                oldTop = this.top;
                QueueElement<TValue> oldBottom = this.bottom;
                QueueElement<TValue> oldTopNext = oldTop.next;

                // The snapshot is used only if top has not moved since it was read.
                if (oldTop == this.top)
                {
                    if (oldTop == oldBottom)
                    {
                        if (oldTopNext == null)
                        {
                            return false;
                        }
                        else
                        {
                            // Bottom is pointing at an older Top. Let's fix it.
                            Interlocked.CompareExchange(ref this.bottom, oldTopNext, oldBottom);
                        }
                    }
                    else
                    {
                        // The value is read before the exchange. Once top moves, the old dummy
                        // node is dropped and its successor becomes the new dummy node.
                        result = oldTopNext.item;

                        // Let's remove the dequeued item. 
                        quit = Interlocked.CompareExchange(ref this.top, oldTopNext, oldTop) == oldTop;
                    }
                }
            }

            Interlocked.Decrement(ref this.size);
            this.OnItemRemoved(result);
            return true;
        }

        /// <summary>
        /// Attempts to peek at an item without removing it from the queue.
        /// </summary>
        /// <param name="result">The value of the top item or the default value
        /// if no item is available.</param>
        /// <returns><b>true</b> if an item is available is not empty otherwise
        /// <b>false</b>.</returns>
        public bool TryPeek(out TValue result)
        {
            QueueElement<TValue> oldTop = this.top;
            if (oldTop != null)
            {
                if (oldTop.next != null)
                {
                    result = oldTop.next.item;
                    return true;
                }
                else
                {
                    result = default(TValue);
                    return false;
                }
            }
            else
            {
                result = default(TValue);
                return false;
            }
        }

        /// <summary>
        /// Removes all items from the queue.
        /// </summary>
        public void Clear()
        {
            // Clear swaps in a new dummy node with plain writes. Its operations are not atomic
            // together, so concurrent callers may see a mix of the old and new queue.
            this.top = new QueueElement<TValue>();
            this.bottom = top;
            Interlocked.Exchange(ref this.size, 0);
        }
    }
}
