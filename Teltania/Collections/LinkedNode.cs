namespace Teltania.Collections
{
    /// <summary>
    /// A node of a <see cref="LinkedList{TValue}"/> that carries one value.
    /// </summary>
    public class LinkedNode<TValue> : LinkedNodeBase<LinkedNode<TValue>>
    {
        public TValue Value { get; set; }
    }
}
