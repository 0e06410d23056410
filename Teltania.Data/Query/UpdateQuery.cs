/*
 * Holds update values, the field names they target and an inherited WHERE condition. ToString
 * renders the field list and the condition.
 */
using System;
using System.Collections;
using System.Text;
using Teltania;
using Teltania.Collections;
using ICollection = System.Collections.ICollection;
using ArrayList = System.Collections.ArrayList;
using Teltania.Data;
using Teltania.Exceptions;

namespace Teltania.Data.Query
{
	public class UpdateQuery : ConditionalQuery
	{
        private Object mUpdateClause;
        private ArrayList mFieldClause;

        public Object UpdateClause
        {
            get { return mUpdateClause; }
        }

        public ArrayList FieldClause
        {
            get { return mFieldClause; }
        }

        public UpdateQuery Fields(params String[] names)
        {
            // The field list is created once and then grows across calls. The first call's length
            // is only an initial capacity, so Fields("a", "b") followed by Fields("c") gives a, b,
            // c.
            if ( mFieldClause == null ) 
            {
                mFieldClause = new ArrayList(names.Length);
            }
            int i;
            for (i = 0; i < names.Length; i++) 
            {
                mFieldClause.Add( names[i] );
            }
            return this;
        }

        public UpdateQuery(params Object[] values) 
        {
            // Stored as given. UpdateClause returns it as an Object, either the array or the
            // collection.
            mUpdateClause = values;
        }

        public UpdateQuery(ICollection values) 
        {
            mUpdateClause = values;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE ");
            if ( mFieldClause != null ) 
            {
                int i;
                for (i = 0; i < mFieldClause.Count; i++)
                {
                    if (i > 0) 
                    {
                        sb.Append(", ");
                    }
                    sb.Append(mFieldClause[i].ToString());
                }
            }
            // With fields Name and Age and a condition, the output is "UPDATE Name, Age WHERE "
            // followed by the condition's own text. Without fields the result is just "UPDATE ".
            if ( WhereClause != null ) 
            {
                sb.Append(" WHERE ");
                sb.Append(WhereClause.ToString());
            }
            return sb.ToString();
        }
	}
}
