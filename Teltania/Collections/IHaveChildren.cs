namespace Teltania.Collections
{
    /// <summary>
    /// An object whose children can be counted and read.
    /// </summary>
    public interface IHaveChildren
    {
        int ChildrenCount { get; }
        object GetChild(int childIndex);
        int GetChildIndex(object child);
    }
}
