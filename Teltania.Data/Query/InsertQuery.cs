/*
 * Holds the values for one insert. QueryBase.Insert builds it, gives it the calling query's
 * processor and adds it to the transaction's command list. ToString renders the stored values as
 * "INSERT " followed by their text joined with commas.
 */
using System;
using System.Collections;
using System.Text;
using Teltania;
using Teltania.Collections;
using ICollection = System.Collections.ICollection;
using IList = System.Collections.IList;

namespace Teltania.Data.Query
{
	/// <summary>
	/// Insert query holding either the params array or the collection it was given.
	/// </summary>
	public class InsertQuery : QueryBase
	{
        private Object mInsertClause;
        public Object InsertClause
        {
            get { return mInsertClause; }
        }

        /// <summary>
        /// Separate values, or one Object[] passed directly, are stored as an array. A single IList
        /// argument binds to the ICollection constructor instead, which is the path
        /// QueryBase.Insert(IList) takes.
        /// </summary>
        public InsertQuery(params Object[] values) 
        {
            mInsertClause = values;
        }

        public InsertQuery(ICollection values) 
        {
            mInsertClause = values;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (mInsertClause != null) 
            {
                sb.Append("INSERT ");
                // An Object[] is also an IList, so this branch takes it first. A collection that
                // is neither, such as a Queue, reaches the last branch and is written as its own
                // ToString text.
                if (mInsertClause is Array) 
                {
                    Array objs = (Array)mInsertClause;
                    int i;
                    for (i = 0; i < objs.Length; i++)
                    {
                        if (i > 0) 
                        {
                            sb.Append(", ");
                        }
                        // Null items throw here; items are joined with ", ".
                        sb.Append(objs.GetValue(i).ToString());
                    }
                } 
                else if (mInsertClause is IList)
                {
                    IList list = (IList)mInsertClause;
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
                    sb.Append( mInsertClause.ToString() );
                }
            }
            // Empty string when nothing was given to insert.
            return sb.ToString();
        }
	}
}
