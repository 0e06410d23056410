namespace Teltania.Collections
{
    /// <summary>
    /// Last-in, first-out stack that many threads may use without a lock.
    /// </summary>
    public interface IConcurrentStack<TValue>
    {
        int Count { get; }
        bool IsEmpty { get; }
        void Push(TValue item);
        bool TryPop(out TValue result);
        bool TryPeek(out TValue result);
        void Clear();
    }
}
