/*
 * Builds a WHERE condition tree through a fluent chain. A comparison method fills the current leaf
 * held in conHolder, and And or Or wrap the whole tree built so far, with a fresh empty leaf as
 * the right side. The first comparison, while conHolder is null, creates that leaf and makes it
 * the root. Every member returns the same query object, so calls read as
 * Where.Equal(...).And.Greater(...). A comparison must come before And or Or, since both throw
 * while the tree is empty.
 */
using System;
using Teltania;
using Teltania.Collections;
using Teltania.Data;
using Teltania.Exceptions;


namespace Teltania.Data.Query
{
	public abstract class ConditionalQuery : QueryBase
	{
        /// <summary>
        /// Leaf that the next comparison call writes into. After And or Or it is the new right-hand
        /// side, so the tree has one open slot at a time.
        /// </summary>
        protected SingleCondition conHolder;
        private Condition mWhereClause;

        public Condition WhereClause
        {
            get {
                return mWhereClause;
            }
            set {
                mWhereClause = value;
            }
        }

        public ConditionalQuery Where
        {
            get {
                return this;
            }
        }

        public ConditionalQuery And
        {
            get {
                // Calling And before any comparison throws, because there is nothing to serve as
                // the left side.
                if (mWhereClause == null) 
                {
                    throw new Exception("Please specifies at least one condition before using operation AND");
                }
                else 
                {
                    conHolder = new SingleCondition();
                    // For example Equal("a", 1), then And, then Greater("b", 2) gives a
                    // NestedCondition whose left is the a leaf and whose right is the b leaf. A
                    // further And wraps that node again, so chains grow to the left.
                    NestedCondition con = new NestedCondition( mWhereClause, conHolder );
                    mWhereClause = con;
                }
                return this;
            }
        }

        public ConditionalQuery Or
        {
            get {
                if (mWhereClause == null) 
                {
                    throw new Exception("Please specifies at least one condition before using operation OR");
                }
                else 
                {
                    conHolder = new SingleCondition();
                    // Same wrapping as And, but passes CombinationType.Or explicitly. And uses the
                    // two-argument form.
                    NestedCondition con = new NestedCondition( mWhereClause, conHolder, CombinationType.Or );
                    mWhereClause = con;
                }
                return this;
            }
        }

        public ConditionalQuery Equal(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            // A second comparison with no And or Or in between overwrites the same leaf, so only
            // the last one counts. Each comparison method below repeats these three assignments
            // and differs only in Operation.
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.Equal;
            return this;
        }

        public ConditionalQuery NotEqual(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.NotEqual;
            return this;
        }

        public ConditionalQuery Greater(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.Greater;
            return this;
        }

        public ConditionalQuery GreaterOrEqual(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.GreaterOrEqual;
            return this;
        }

        public ConditionalQuery Less(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.Less;
            return this;
        }

        public ConditionalQuery LessOrEqual(String fieldName, IComparable value)
        {
            if (conHolder == null) 
            {
                conHolder = new SingleCondition();
                mWhereClause = conHolder;
            }
            conHolder.Field = fieldName;
            conHolder.Value = value;
            conHolder.Operation = ComparisionType.LessOrEqual;
            return this;
        }

        /// <summary>
        /// Returns the query this one was appended under, as recorded by QueryBase when the query
        /// joined a transaction.
        /// </summary>
        private QueryBase Back 
        {
            get {
                return mParentQuery;
            }
        }
	}
}
