namespace Teltania.Collections
{
    /// <summary>
    /// Untyped, counted collection whose items can be read by index.
    /// </summary>
    public interface ICollection : System.Collections.IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
    }
}
