/*
 * Integer list with all its behaviour inherited; inside this namespace, List<int> binds to the
 * namespace's own generic List, not the imported System one.
 */
using System.Collections.Generic;

namespace Teltania.Collections
{
    public class IntegerList : List<int>, IIntCollection
    {
        public IntegerList()
        {
        }

        protected override void OnItemAdded(int item)
        {
            base.OnItemAdded(item);
        }

        protected override void OnItemRemoved(int item)
        {
            base.OnItemRemoved(item);
        }
    }
}
