namespace Teltania.Collections
{
    /// <summary>
    /// First-in, first-out queue that many threads may use without a lock.
    /// </summary>
    public interface IConcurrentQueue<TValue>
    {
        int Count { get; }
        bool IsEmpty { get; }
        void Enqueue(TValue item);
        bool TryDequeue(out TValue result);
        bool TryPeek(out TValue result);
        void Clear();
    }
}
