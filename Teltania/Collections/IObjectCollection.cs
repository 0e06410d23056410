namespace Teltania.Collections
{
    /// <summary>
    /// Collection of untyped objects.
    /// </summary>
    public interface IObjectCollection : ICollection<object>
    {
    }
}
