namespace Teltania.Collections
{
    /// <summary>
    /// Collection of integers.
    /// </summary>
    public interface IIntCollection : ICollection<int>
    {
    }
}
