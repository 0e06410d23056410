/*
 * Stack whose Clone makes another Stack, because OnCreateNewInstance is overridden to create this
 * type.
 */
namespace Teltania.Collections
{
    public class Stack<TValue> : StackBase<TValue>
    {
        public Stack()
        {
        }

        public Stack(int capacity)
            : base(capacity)
        {
        }

        protected override StackBase<TValue> OnCreateNewInstance(int capacity)
        {
            return new Stack<TValue>(capacity);
        }
    }
}
