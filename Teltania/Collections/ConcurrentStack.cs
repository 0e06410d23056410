using System.Linq;
using System.Threading;

namespace Teltania.Collections
{
    /// <summary>
    /// This is a linked stack under a fixed sentinel node. The top item is top.next, and pushes and
    /// pops exchange only that link.
    /// </summary>
    public class ConcurrentStack<TValue>: IConcurrentStack<TValue>
    {
        class StackElement<TElement>
        {
            public StackElement<TElement> next;
            public TElement item;
        }

        private StackElement<TValue> top;
        private int size;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentStack&lt;TValue&gt;" /> class.
        /// </summary>
        public ConcurrentStack()
        {
            this.top = new StackElement<TValue>();
        }

        /// <summary>
        /// Gets the number of items in the stack.
        /// </summary>
        /// <value>
        /// The stack item count.
        /// </value>
        public int Count
        {
            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this stack is empty.
        /// </summary>
        /// <value>
        /// <b>true</b> if this stack is empty; otherwise <b>false</b>.
        /// </value>
        public bool IsEmpty
        {
            get
            {
                return this.top.next == null;
            }
        }

        /// <summary>
        /// Adds an item to the top of the stack.
        /// </summary>
        /// <param name="item">The item to be pushed.</param>
        public void Push(TValue item)
        {
            StackElement<TValue> newTop = new StackElement<TValue>();
            newTop.item = item;
            
            do
            {
                // The expected successor is read again each time through the loop, so a failed
                // exchange retries against the latest top item.
                newTop.next = this.top.next;
            }
            while(Interlocked.CompareExchange(ref this.top.next, newTop, newTop.next) != newTop.next);

            Interlocked.Increment(ref this.size);
        }

        /// <summary>
        /// Attempts to pop an element from the stack.
        /// </summary>
        /// <param name="result">The element popped from the stack or the default
        /// value if the stack is empty.</param>
        /// <returns><b>true</b> if stack was not empty otherwise <b>false</b>.</returns>
        public bool TryPop(out TValue result)
        {
            StackElement<TValue> oldTop = null;
            do
            {
                oldTop = this.top.next;
                if (oldTop == null)
                {
                    result = default(TValue);
                    return false;
                }
            }
            while (Interlocked.CompareExchange(ref this.top.next, oldTop.next, oldTop) != oldTop);

            result = oldTop.item;

            // size is changed after the link changes, so Count can briefly lag behind the
            // contents.
            Interlocked.Decrement(ref this.size);

            return true;
        }
        
        /// <summary>
        /// Attempts to peek at the top item of the stack without
        /// removing it.
        /// </summary>
        /// <param name="result">The value of the top item on
        /// the stack if available otherwise the default value.</param>
        /// <returns><b>true</b> if an item was returned <b>false</b>.</returns>
        public bool TryPeek(out TValue result)
        {
            StackElement<TValue> oldTop = this.top.next;
            if (oldTop != null)
            {
                result = oldTop.item;
                return true;
            }
            else
            {
                result = default(TValue);
                return false;
            }
        }

        /// <summary>
        /// Removes all items from the stack.
        /// </summary>
        public void Clear()
        {
            // Clear replaces the sentinel itself. A push or pop already in progress may act on the
            // old sentinel and be lost.
            this.top = new StackElement<TValue>();
            Interlocked.Exchange(ref this.size, 0);
        }
    }
}
