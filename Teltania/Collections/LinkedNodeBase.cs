namespace Teltania.Collections
{
    /// <summary>
    /// A node of a <see cref="LinkedListBase{TNode}"/>, linked to its neighbours.
    /// </summary>
    public class LinkedNodeBase<TNode> where TNode : LinkedNodeBase<TNode>
    {
        public TNode Next { get; set; }
        public TNode Previous { get; set; }
    }
}
