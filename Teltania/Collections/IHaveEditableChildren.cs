namespace Teltania.Collections
{
    /// <summary>
    /// An object whose children can also be added and removed.
    /// </summary>
    public interface IHaveEditableChildren
    {
        void RemoveAllChildren();
        /// <summary>
        /// Returns the index of the added child.
        /// </summary>
        int AddChild(object child);
        void RemoveChild(int childIndex);
        void RemoveChild(object child);
    }
}
