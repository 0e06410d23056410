namespace Teltania.Collections
{
    public partial class ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// The wrapped dictionary; every access holds slimLock.
        /// </summary>
        private Dictionary<TKey, TValue> dictionary;
    }
}
