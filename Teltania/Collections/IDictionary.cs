namespace Teltania.Collections
{
    /// <summary>
    /// Untyped dictionary contract that adds writing and removal to the untyped lookup.
    /// </summary>
    public interface IDictionary : ILookup
    {
        new object this[object key] { get; set; }
        void Add(object key, object value);
        void Remove(object key);
    }
}
