using System;
using System.Collections.Generic;

namespace Teltania.Collections
{
    /// <summary>
    /// Represents a strongly typed linked list of objects.
    /// </summary>
    public class LinkedList<TValue> : LinkedListBase<LinkedNode<TValue>>
    {
        public LinkedList()
        {
        }

        /// <summary>
        /// Adds a new node containing the specified value at the start of <see cref="LinkedList{TValue}"/>.
        /// </summary>
        /// <param name="value">The value to add at the start of the <see cref="LinkedList{TValue}"/></param>
        /// <returns>The new <see cref="LinkedNode{TValue}"/> containing the value.</returns>
        public LinkedNode<TValue> AddFirst(TValue value)
        {
            LinkedNode<TValue> node = CreateNewNode();
            node.Value = value;

            base.AddFirst(node);

            return node;
        }

        /// <summary>
        /// Each value is pushed onto the front in turn, so the collection ends up in reverse order
        /// at the list head.
        /// </summary>
        public void AddFirst(ICollection<TValue> values)
        {
            if (values != null && values.Count > 0)
            {
                // Relies on ICollection<TValue> offering an indexer.
                for (int i = 0; i < values.Count; i++)
                {
                    AddFirst(values[i]);
                }
            }
        }

        /// <summary>
        /// Adds a new node containing the specified value at the end of the <see cref="LinkedList{TValue}"/>.
        /// </summary>
        /// <param name="value">The value to add at the end of the <see cref="LinkedList{TValue}"/>.</param>
        /// <returns>The new <see cref="LinkedNode{TValue}"/> containing the value.</returns>
        public LinkedNode<TValue> AddLast(TValue value)
        {
            LinkedNode<TValue> node = CreateNewNode();
            node.Value = value;

            base.AddLast(node);

            return node;
        }

        public void AddLast(ICollection<TValue> values)
        {
            if (values != null && values.Count > 0)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    AddLast(values[i]);
                }
            }
        }

        /// <summary>
        /// Adds a new node containing the specified value after the specified existing node in the <see cref="LinkedList{TValue}"/>.
        /// </summary>
        /// <param name="existingNode">The <see cref="LinkedNode{TValue}"/> after which to insert a new <see cref="LinkedNode{TValue}"/> containing value.</param>
        /// <param name="value">The value to add to the <see cref="LinkedList{TValue}"/>.</param>
        /// <returns>The new <see cref="LinkedNode{TValue}"/> containing the value.</returns>
        public LinkedNode<TValue> AddAfter(LinkedNode<TValue> existingNode, TValue value)
        {
            LinkedNode<TValue> node = CreateNewNode();
            node.Value = value;

            // The new node is linked relative to existingNode without checking that existingNode
            // belongs to this list; a node from another list corrupts both counts.
            base.AddAfter(existingNode, node);

            return node;
        }

        /// <summary>
        /// Adds a new node containing the specified value before the specified existing node in the <see cref="LinkedList{TValue}"/>.
        /// </summary>
        /// <param name="existingNode">The <see cref="LinkedNode{TValue}"/> before which to insert a new <see cref="LinkedNode{TValue}"/> containing value.</param>
        /// <param name="value">The value to add to the <see cref="LinkedList{TValue}"/>.</param>
        /// <returns>The new <see cref="LinkedNode{TValue}"/> containing the value.</returns>
        public LinkedNode<TValue> AddBefore(LinkedNode<TValue> existingNode, TValue value)
        {
            LinkedNode<TValue> node = CreateNewNode();
            node.Value = value;

            base.AddBefore(existingNode, node);

            return node;
        }

        /// <summary>
        /// Removes the first occurrence of the specified value from the <see cref="LinkedList{TValue}"/>.
        /// </summary>
        /// <param name="value">The value to be removed from the <see cref="LinkedList{TValue}"/>.</param>
        /// <returns>true if the element containing value is successfully removed; otherwise, false.</returns>
        public bool Remove(TValue value)
        {
            bool result = false;
           
            for (LinkedNode<TValue> node = FirstNode; node != null; node = node.Next)
            {
                // The default comparer also matches a null value held in the list; FindFirst,
                // FindLast and Contains compare the same way.
                if (EqualityComparer<TValue>.Default.Equals(node.Value, value))
                {
                    result = true;

                    // Only the first match is unlinked; later equal values remain.
                    base.Remove(node);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the first <see cref="LinkedNode{TValue}"/> that contains the specified value.
        /// </summary>
        /// <param name="value">The value to locate in the <see cref="LinkedList{TValue}"/>.</param>
        public LinkedNode<TValue> FindFirst(TValue value)
        {
            LinkedNode<TValue> result = null;

            for (LinkedNode<TValue> node = this.FirstNode; node != null; node = node.Next)
            {
                if (EqualityComparer<TValue>.Default.Equals(node.Value, value))
                {
                    result = node;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the last <see cref="LinkedNode{TValue}"/> that contains the specified value.
        /// </summary>
        /// <param name="value">The value to locate in the <see cref="LinkedList{TValue}"/>.</param>
        public LinkedNode<TValue> FindLast(TValue value)
        {
            LinkedNode<TValue> result = null;

            // Walks backward from the tail, so it returns the match nearest the end.
            for (LinkedNode<TValue> node = this.LastNode; node != null; node = node.Previous)
            {
                if (EqualityComparer<TValue>.Default.Equals(node.Value, value))
                {
                    result = node;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns whether or not the <see cref="LinkedList{TValue}"/> contains the specified value.
        /// </summary>
        /// <param name="value">The value to locate in the <see cref="LinkedList{TValue}"/>.</param>
        /// <returns>true if the <see cref="LinkedList{TValue}"/> contains the value; false otherwise.</returns>
        public bool Contains(TValue value)
        {
            bool result = false;

            for (LinkedNode<TValue> node = this.FirstNode; node != null; node = node.Next)
            {
                if (EqualityComparer<TValue>.Default.Equals(node.Value, value))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }



        /// <summary>
        /// No bounds check is made: the array must have room for Count items from index onward, or
        /// IndexOutOfRangeException is thrown part way through.
        /// </summary>
        public void CopyTo(TValue[] array, int index)
        {
            for (LinkedNode<TValue> node = this.FirstNode; node != null; node = node.Next)
            {
                array[index] = node.Value;
                index++;
            }
        }

        // support for more primitive collection classes as well
        public void CopyTo(IList<TValue> list)
        {
            TValue[] values = this.ToArray();

            list.AddRange(values);
        }

        /// <summary>
        /// Copys the <see cref="LinkedList{TValue}"/> to a new array.
        /// </summary>
        /// <returns>A new array containing the elements of the <see cref="LinkedList{TValue}"/>.</returns> 
        public TValue[] ToArray()
        {
            TValue[] array = new TValue[this.Count];

            LinkedNode<TValue> node = this.FirstNode;
            int index = 0;
            for (; node != null; node = node.Next)
            {
                array[index] = node.Value;
                index++;
            }
            return array;
        }
    }
}
