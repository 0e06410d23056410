namespace Teltania.Collections
{
    public partial class ConcurrentList<TValue>
    {
        /// <summary>
        /// The list itself; every access holds syncRoot.
        /// </summary>
        private List<TValue> syncList;
    }
}
