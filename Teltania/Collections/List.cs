using System.Collections.Generic;

namespace Teltania.Collections
{
    /// <summary>
    /// Non-generic list of objects over the namespace's own List&lt;object&gt;; both hooks only
    /// forward to the base and add nothing.
    /// </summary>
    public class List : List<object>, IObjectCollection 
    {
        public List() 
        {
        }

        protected override void OnItemAdded(object item)
        {
            base.OnItemAdded(item);
        }

        protected override void OnItemRemoved(object item)
        {
            base.OnItemRemoved(item);
        }
    }
}
