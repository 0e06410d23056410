using System;
using System.Collections;
using System.Collections.Generic;

namespace Teltania.Collections
{
    /// <summary>
    /// The list owns its node links; a node must belong to at most one list at a time, since adding
    /// relinks it without detaching it from elsewhere.
    /// </summary>
    public class LinkedListBase<TNode> : IEnumerable<TNode>, IIterable<TNode>, IIterable where TNode : LinkedNodeBase<TNode>, new()
    {
        private TNode firstNode;
        private TNode lastNode;
        private int count;

        public LinkedListBase()
        {
        }

        public int Count
        {
            get { return this.count; }
        }

        public TNode FirstNode
        {
            get { return this.firstNode; }
        }

        public TNode LastNode
        {
            get { return this.lastNode; }
        }

        #region template method pattern start
        /// <summary>
        /// Overridable factory so derived lists can supply a node subtype; requires the new()
        /// constraint on TNode.
        /// </summary>
        protected virtual TNode CreateNewNode()
        {
            return new TNode();
        }
        #endregion


        #region new node append methods
        /// <summary>
        /// Adds the specified new node at the start of the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        /// <param name="newNode">The new <see cref="LinkedNodeBase{TNode}"/> to add at the start of the <see cref="LinkedListBase{TNode}"/>.</param>
        public void AddFirst(TNode newNode)
        {
            if (this.firstNode != null)
            {
                // The new node's own Previous is not reset, so it must arrive unlinked.
                newNode.Next = this.firstNode;
                this.firstNode.Previous = newNode;
                this.firstNode = newNode;
            }
            else
            { // list is empty
                this.firstNode = newNode;
                this.lastNode = newNode;
            }

            this.count++;
        }

        public void AddFirst(ICollection<TNode> values)
        {
            if (values != null && values.Count > 0)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // Each node goes to the front in turn, so the first element of values ends up
                    // last among them.
                    this.AddFirst(values[i]);
                }
            }
        }

        /// <summary>
        /// Adds the specified new node at the end of the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        /// <param name="newNode">The new <see cref="LinkedNodeBase{TNode}"/> to add at the end of the <see cref="LinkedListBase{TNode}"/>.</param>
        public void AddLast(TNode newNode)
        {
            if (this.lastNode != null)
            {
                newNode.Previous = this.lastNode;
                this.lastNode.Next = newNode;
                this.lastNode = newNode;
            }
            else
            { // list is empty
                this.firstNode = newNode;
                this.lastNode = newNode;
            }
            this.count++;
        }

        public void AddLast(ICollection<TNode> values)
        {
            if (values != null && values.Count > 0)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    this.AddLast(values[i]);
                }
            }
        }

        /// <summary>
        /// Adds the specified new node after the specified existing node in the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        /// <param name="existingNode">The <see cref="LinkedNodeBase{TNode}"/> after which to insert <paramref name="newNode"/>.</param>
        /// <param name="newNode">The <see cref="LinkedNodeBase{TNode}"/> to add to the <see cref="LinkedListBase{TNode}"/>.</param>
        public void AddAfter(TNode existingNode, TNode newNode)
        {
            // No check is made that existingNode is in this list; count is incremented regardless.
            if (existingNode.Next != null)
            {
                newNode.Previous = existingNode;
                newNode.Next = existingNode.Next;
                TNode temp = existingNode.Next;
                temp.Previous = newNode;
                existingNode.Next = newNode;
            }
            else
            { // existingNode == last node
                newNode.Previous = existingNode;
                existingNode.Next = newNode;
                this.lastNode = newNode;
            }
            this.count = this.count + 1;
        }

        /// <summary>
        /// Adds the specified new node before the specified existing node in the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        /// <param name="existingNode">The <see cref="LinkedNodeBase{TNode}"/> before which to insert <paramref name="newNode"/>.</param>
        /// <param name="newNode">>The <see cref="LinkedNodeBase{TNode}"/> to add to the <see cref="LinkedListBase{TNode}"/>.</param>
        public void AddBefore(TNode existingNode, TNode newNode)
        {
            if (existingNode.Previous != null)
            {
                newNode.Previous = existingNode.Previous;
                newNode.Next = existingNode;
                TNode temp = existingNode.Previous;
                temp.Next = newNode;
                existingNode.Previous = newNode;
            }
            else
            { // ie. existingNode == first node
                newNode.Next = existingNode;
                existingNode.Previous = newNode;
                this.firstNode = newNode;
            }
            this.count = this.count + 1;
        }
        #endregion

        #region node/item remove methods
        /// <summary>
        /// Removes the specified <see cref="LinkedNodeBase{TNode}"/> from the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        /// <param name="node">The <see cref="LinkedNodeBase{TNode}"/> to remove from the <see cref="LinkedListBase{TNode}"/>.</param>
        public void Remove(TNode node)
        {
            // The removed node keeps its Next and Previous links, so it must not be reused until
            // they are cleared. Removing a node not in this list still decrements count.
            if (node.Previous != null)
            {
                TNode temp = node.Previous;
                temp.Next = node.Next;
            }
            else
            { // node == first node
                this.firstNode = node.Next;
            }
            if (node.Next != null)
            {
                TNode temp = node.Next;
                temp.Previous = node.Previous;
            }
            else
            { // node = last node
                this.lastNode = node.Previous;
            }
            this.count = this.count - 1;
        }

        /// <summary>
        /// Removes the <see cref="LinkedNodeBase{TNode}"/> at the start of the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        public void RemoveFirst()
        {
            if (this.firstNode != null)
            {
                // The old first node keeps its Next link to its successor after removal.
                if (this.firstNode.Next != null)
                {
                    TNode temp = this.firstNode.Next;
                    temp.Previous = null;
                    this.firstNode = this.firstNode.Next;
                }
                else
                { // this.Count == 1
                    this.firstNode = null;
                    this.lastNode = null;
                }
                this.count = this.count - 1;
            }
        }

        /// <summary>
        /// Removes the <see cref="LinkedNodeBase{TNode}"/> at the end of the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        public void RemoveLast()
        {
            if (this.lastNode != null)
            {
                if (this.lastNode.Previous != null)
                {
                    TNode temp = this.lastNode.Previous;
                    temp.Next = null;
                    this.lastNode = this.lastNode.Previous;
                }
                else
                { // this.Count == 1
                    this.firstNode = null;
                    this.lastNode = null;
                }
                this.count--;
            }
        }

        /// <summary>
        /// Removes all nodes from the <see cref="LinkedListBase{TNode}"/>.
        /// </summary>
        public void Clear()
        {
            // Nodes are dropped without unlinking, so any held node still points at its former
            // neighbours.
            this.count = 0;
            this.firstNode = null;
            this.lastNode = null;
        }
        #endregion

        #region list level methods
        /// <summary>
        /// Clones the <see cref="LinkedList{TValue}"/> to a new instance.
        /// </summary>
        /// <returns>A new instance of <see cref="LinkedList{TValue}"/> containing shallow copied data</returns>
        public LinkedListBase<TNode> Clone()
        {
            // The nodes are shared rather than copied, so changing links through either list
            // corrupts the other; the two counts also drift apart.
            LinkedListBase<TNode> result = new LinkedListBase<TNode>();
            result.firstNode = this.firstNode;
            result.lastNode = this.lastNode;
            result.count = this.count;

            return result;
        }

        /// <summary>
        /// Reverses the order of the <see cref="LinkedList{TValue}"/>.
        /// </summary>
        public void Reverse()
        {
            if (this.count > 0)
            {
                TNode temp;
                // Swaps Next and Previous on every node; temp holds the original Next so the walk
                // continues forward despite the swap.
                for (TNode node = this.FirstNode; node != null; )
                {
                    temp = node.Next;
                    node.Next = node.Previous;
                    node.Previous = temp;
                    node = temp;
                }
                // After the swap the old tail becomes the head and vice versa.
                temp = this.lastNode;
                this.lastNode = this.firstNode;
                this.firstNode = temp;
            }
        }
        #endregion

        #region Iterator support
        /// <summary>
        /// Reads the host's first node at each Reset, so changing the list while iterating may skip
        /// nodes or visit removed ones.
        /// </summary>
        private sealed class LinkedListIterator : IIterator<TNode>, IEnumerator<TNode>, IIterator
        {
            public LinkedListIterator(LinkedListBase<TNode> host)
            {
                this.host = host;
                Reset();
            }

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return current; }
            }

            #endregion

            #region IIterator Members

            object IIterator.Current
            {
                get { return current; }
            }

            public bool MoveNext()
            {
                bool result = false;
                // Current keeps the last node after the end is reached rather than becoming null.
                if (!hasReachedEnd)
                {
                    this.current = wrapper;
                    this.wrapper = current.Next;
                    // wrapper has already moved ahead, so removing the current node during
                    // iteration does not break the walk.
                    hasReachedEnd = (wrapper == null);
                    result = true;
                }
                return result;
            }

            public void MoveFirst()
            {
                Reset();
            }

            public void Reset()
            {
                this.wrapper = host.FirstNode;
                hasReachedEnd = (wrapper == null);
            }

            #endregion

            #region IIterator<TNode> Members

            public TNode Current
            {
                get { return current; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                // do nothing
            }

            #endregion

            // the reference returned as current
            TNode current;
            // temporary reference to the next node in line
            TNode wrapper;
            // list to iterate over
            LinkedListBase<TNode> host;
            // flag to indicate if we have reached the last element in list
            // thus no more elements for iteration
            bool hasReachedEnd = false;
        }
        #endregion

        #region Enumeration interface implementations - both public and private interfaces
        IEnumerator<TNode> IEnumerable<TNode>.GetEnumerator()
        {
            return new LinkedListIterator(this);
        }

        // private interfaces
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new LinkedListIterator(this);
        }

        IIterator IIterable.GetIterator()
        {
            return new LinkedListIterator(this);
        }

        IIterator<TNode> IIterable<TNode>.GetIterator()
        {
            return new LinkedListIterator(this);
        }
        #endregion
    }
}
