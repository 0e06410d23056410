/*
 * Generic list over ListBase<TValue> that adds only constructors, a factory override and a typed
 * Clone.
 */
namespace Teltania.Collections
{
    public class List<TValue> : ListBase<TValue>
    {
        public List()
        {
        }

        public List(int capacity)
            : base(capacity)
        {
        }

        public List(TValue[] items)
            : base(items)
        {
        }

        public List(ICollection<TValue> items)
            : base(items)
        {
        }

        /// <summary>
        /// Builds an empty List&lt;TValue&gt; of the given capacity, so instances the base creates
        /// through this hook keep the derived type.
        /// </summary>
        protected override ListBase<TValue> OnCreateNewInstance(int capacity)
        {
            return new List<TValue>(capacity);
        }

        /// <summary>
        /// Creates a shallow copy of this instance
        /// </summary>
        /// <returns>shallow copy</returns>
        public List<TValue> Clone()
        {
            // The cast succeeds only when OnClone returns a List<TValue>; otherwise it throws
            // InvalidCastException.
            return (List<TValue>)OnClone();
        }
    }
}
