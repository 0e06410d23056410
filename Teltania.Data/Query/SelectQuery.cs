/*
 * Collects the parts of a select through chained calls that each return the same query, then
 * renders them as text. QueryBase.Select creates the query, appends it to the transaction's
 * command list and returns it, so these calls configure it until End goes back to the enclosing
 * query. Each clause list stays null until its first call, and ToString uses null to leave that
 * part out. ToString writes the select entries, fields, FROM, WHERE, ORDER BY, TAKE and SKIP in
 * that fixed order, whatever order the calls came in. SelectedFields reads the Fields and Distinct
 * lists to report which fields are read.
 */
using System;
using System.Collections;
using System.Text;
using Teltania;
using Teltania.Collections;
using ArrayList = System.Collections.ArrayList;
using Teltania.Application.Sort;
using Teltania.Data;
using Teltania.Exceptions;

namespace Teltania.Data.Query
{
	/// <summary>
	/// Select query. An ItemsToTake or ItemsToSkip of -1 means unset and is left out of the text; 0
	/// or more is rendered.
	/// </summary>
	public class SelectQuery : ConditionalQuery
	{
        /// <summary>
        /// Set whenever Distinct is called, even with no field names.
        /// </summary>
        internal bool HasDistinct = false;
        /// <summary>
        /// Take and Skip overwrite these, so a second call replaces the first rather than adding to
        /// it.
        /// </summary>
        private int mItemsToTake = -1;
        private int mItemsToSkip = -1;

        /// <summary>
        /// Stays null when Distinct or an aggregate is called with no names, since AppendSelect
        /// runs only inside their loops.
        /// </summary>
        private SelectInfoCollection mSelectClause;
        /// <summary>
        /// Fields() with no names still creates an empty list. ToString then writes "SELECT " with
        /// nothing after it, and SelectedFields returns that empty list instead of the Distinct
        /// names.
        /// </summary>
        private ArrayList mFieldClause;
        private ArrayList mFromClause;
        private OrderByInfoCollection mOrderByClause;

        public SelectInfoCollection SelectClause
        {
            get { return mSelectClause; }
        }

        public ArrayList FieldClause
        {
            get { return mFieldClause; }
        }

        public ArrayList FromClause
        {
            get { return mFromClause; }
        }

        public OrderByInfoCollection OrderByClause
        {
            get { return mOrderByClause; }
        }

        public int ItemsToTake
        {
            get {
                return mItemsToTake;
            }
            set 
            {
                mItemsToTake = value;
            }
        }

        public int ItemsToSkip
        {
            get {
                return mItemsToSkip;
            }
            set 
            {
                mItemsToSkip = value;
            }
        }

        /// <summary>
        /// Shared by Distinct and the four aggregates; duplicates are not checked, so calling
        /// Sum("x") twice adds two entries.
        /// </summary>
        private void AppendSelect(SelectInfo info)
        {
            if ( mSelectClause == null ) 
            {
                mSelectClause = new SelectInfoCollection();
            }
            mSelectClause.Add( info );
        }

        /// <summary>
        /// ToString does not read HasDistinct, so Distinct with no names leaves the rendered text
        /// unchanged.
        /// </summary>
        public SelectQuery Distinct(params String[] fieldNames)
        {
            HasDistinct = true;
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                // Distinct and the aggregates share one select list, and its order follows the
                // order of the calls.
                this.AppendSelect( new SelectInfo(fieldNames[i], SelectType.Distinct ) );
            }
            return this;
        }

        /// <summary>
        /// The fields a select reads: those given to Fields, else those given to Distinct in call
        /// order; null for all fields.
        /// </summary>
        public ArrayList SelectedFields
        {
            get
            {
                ArrayList names = mFieldClause;
                // The loop tests mFieldClause on every pass, so once Fields was called it never
                // runs and the query's own list is returned; changes made to it reach the query.
                // Example: Distinct("a").Sum("b").Distinct("c") yields [a, c], and the Sum entry
                // is skipped.
                for (int i = 0; mFieldClause == null && mSelectClause != null && i < mSelectClause.Count; i++)
                {
                    if (mSelectClause[i].Type == SelectType.Distinct)
                    {
                        if (names == null)
                        {
                            names = new ArrayList();
                        }
                        names.Add(mSelectClause[i].FieldName);
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// Names are appended as given, duplicates included, and ToString writes them in this
        /// order.
        /// </summary>
        public SelectQuery Fields(params String[] names)
        {
            if ( mFieldClause == null ) 
            {
                // The list is sized only on the first call; later calls add to it.
                mFieldClause = new ArrayList(names.Length);
            }
            int i;
            for (i = 0; i < names.Length; i++) 
            {
                mFieldClause.Add( names[i] );
            }
            return this;
        }

        public SelectQuery Average(params String[] fieldNames)
        {
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                this.AppendSelect( new SelectInfo(fieldNames[i], SelectType.Avg ) );
            }
            return this;
        }

        public SelectQuery Max(params String[] fieldNames)
        {
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                this.AppendSelect( new SelectInfo(fieldNames[i], SelectType.Max ) );
            }
            return this;
        }

        public SelectQuery Min(params String[] fieldNames)
        {
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                this.AppendSelect( new SelectInfo(fieldNames[i], SelectType.Min ) );
            }
            return this;
        }

        public SelectQuery Sum(params String[] fieldNames)
        {
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                this.AppendSelect( new SelectInfo(fieldNames[i], SelectType.Sum ) );
            }
            return this;
        }

        /// <summary>
        /// Types are kept in call order, duplicates included. ToString writes each with
        /// Type.ToString, which gives the full name, such as System.String.
        /// </summary>
        public SelectQuery From(params Type[] dataTypes)
        {
            if ( mFromClause == null ) 
            {
                mFromClause = new ArrayList(dataTypes.Length);
            }
            int i;
            for (i = 0; i < dataTypes.Length; i++) 
            {
                mFromClause.Add( dataTypes[i] );
            }
            return this;
        }

        /// <summary>
        /// Both OrderBy overloads add to one list, so mixed calls keep their call order in the
        /// rendered ORDER BY.
        /// </summary>
        public SelectQuery OrderBy(params String[] fieldNames)
        {
            if ( mOrderByClause == null ) 
            {
                mOrderByClause = new OrderByInfoCollection();
            }
            int i;
            for (i = 0; i < fieldNames.Length; i++) 
            {
                mOrderByClause.Add( new OrderByInfo( fieldNames[i] ) );
            }
            return this;
        }

        public SelectQuery OrderBy(String fieldName, SortDirection direction)
        {
            if ( mOrderByClause == null ) 
            {
                mOrderByClause = new OrderByInfoCollection();
            }
            mOrderByClause.Add( new OrderByInfo( fieldName, direction ) );
            return this;
        }

        public SelectQuery Take(int numberOfItems) 
        {
            // No range check: a negative value other than -1 is stored and, being below 0, is left
            // out of ToString.
            mItemsToTake = numberOfItems;
            return this;
        }

        /// <summary>
        /// Skip(0) is rendered as " SKIP 0", since every value above -1 is written.
        /// </summary>
        public SelectQuery Skip(int items) 
        {
            mItemsToSkip = items;
            return this;
        }

        public SelectQuery()
        {
        }
        


        /// <summary>
        /// Example: Fields("Name", "Age").From(typeof(String)).Take(5) renders "SELECT Name, Age
        /// FROM System.String TAKE 5". With nothing set the result is an empty string, and with
        /// only From set it starts with " FROM".
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            if ( mSelectClause != null ) 
            {
                sb.Append(mSelectClause.ToString());
            }
            if ( mFieldClause != null ) 
            {
                // Fields follow the select entries after a separator, or open the SELECT.
                sb.Append(mSelectClause != null ? ", " : "SELECT ");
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
            if ( mFromClause != null ) 
            {
                sb.Append(" FROM ");
                int i;
                for (i = 0; i < mFromClause.Count; i++)
                {
                    if (i > 0) 
                    {
                        sb.Append(", ");
                    }
                    sb.Append(mFromClause[i].ToString());
                }
            }
            // WhereClause is inherited rather than declared here, and it is written with its own
            // ToString.
            if ( WhereClause != null ) 
            {
                sb.Append(" WHERE ");
                sb.Append(WhereClause.ToString());
            }
            if ( mOrderByClause != null ) 
            {
                // OrderByClause text supplies its own "ORDER BY ".
                sb.Append(" ");
                sb.Append(mOrderByClause.ToString());
            }
            if ( mItemsToTake > -1 ) 
            {
                // Example: Take(10).Skip(20) renders " TAKE 10 SKIP 20"; TAKE always comes before
                // SKIP whatever the call order.
                sb.AppendFormat(" TAKE {0}", mItemsToTake);
            }
            if ( mItemsToSkip > -1 ) 
            {
                sb.AppendFormat(" SKIP {0}", mItemsToSkip);
            }
            return sb.ToString();
        }
    }
}
