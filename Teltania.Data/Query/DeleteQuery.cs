/*
 * Holds the targets of a delete, a type set by From, and the WHERE condition inherited from
 * ConditionalQuery. ToString renders only the targets.
 */
using System;
using System.Collections;
using System.Text;
using Teltania;
using Teltania.Collections;
using ICollection = System.Collections.ICollection;
using IList = System.Collections.IList;
using Teltania.Data;
using Teltania.Exceptions;

namespace Teltania.Data.Query
{
	public class DeleteQuery : ConditionalQuery
	{
        /// <summary>
        /// Holds the params array, the given ICollection, or null after the parameterless
        /// constructor. ToString branches on which of these it is.
        /// </summary>
        private Object mDeleteClause;
        private Object mFromClause;

        public Object DeleteClause
        {
            get { return mDeleteClause; }
        }

        public Object FromClause
        {
            get { return mFromClause; }
        }

        public DeleteQuery From(Type objectType)
        {
            mFromClause = objectType;
            return this;
        }

        public DeleteQuery()
        {
        }

        public DeleteQuery(params Object[] values) 
        {
            mDeleteClause = values;
        }

        public DeleteQuery(ICollection values) 
        {
            mDeleteClause = values;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // With no delete targets the result is an empty string, not a bare "DELETE".
            if (mDeleteClause != null) 
            {
                sb.Append("DELETE ");
                // Array elements are joined with ", ". For example, values 1 and 2 give "DELETE 1,
                // 2".
                if (mDeleteClause is Array) 
                {
                    Array objs = (Array)mDeleteClause;
                    int i;
                    for (i = 0; i < objs.Length; i++)
                    {
                        if (i > 0) 
                        {
                            sb.Append(", ");
                        }
                        sb.Append(objs.GetValue(i).ToString());
                    }
                } 
                else if (mDeleteClause is IList)
                {
                    // An ICollection that is also an IList is joined the same way. Any other
                    // collection falls through to its own ToString.
                    IList list = (IList)mDeleteClause;
                    int i;
                    for (i = 0; i < list.Count; i++)
                    {
                        if (i > 0) 
                        {
                            sb.Append(", ");
                        }
                        sb.Append(list[i].ToString());
                    }
                }
                else 
                {
                    sb.Append( mDeleteClause.ToString() );
                }
            }
            return sb.ToString();
        }
	}
}
