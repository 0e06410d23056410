/*
 * Base for every query in a fluent chain. Insert, Select, Update, Delete and Begin each create a
 * child query, give it this query's processor and append it to a transaction's command list.
 * Inside a TransactionQuery the child joins that query's own Transaction and points back to it.
 * Elsewhere the child joins the parent transaction and inherits this query's parent. End climbs
 * back up so chaining can continue, Execute hands the query to the processor, and Context reads
 * and writes are forwarded up the chain.
 */
using System;
using System.Collections;
using Teltania.Collections;
using IList = System.Collections.IList;
using Teltania.Application.Sort;

namespace Teltania.Data.Query
{
	public abstract class QueryBase
	{
        /// <summary>
        /// Query that End returns to; null for a top-level query.
        /// </summary>
        protected QueryBase mParentQuery;
        private Transaction mParentTransaction;
        private IQueryProcessor mProcessor;
        private ExecuteResult resultSet;
        private Object mContext;

        public Transaction ParentTransaction
        {
            get { return mParentTransaction; }
            set { mParentTransaction = value; }
        }

        public IQueryProcessor Processor
        {
            get { return mProcessor; }
            set { mProcessor = value; }
        }

        /// <summary>
        /// Requires mParentTransaction to be set, and creates the command list on first use.
        /// </summary>
        protected void AppendQueryToParent(QueryBase value)
        {
            if (mParentTransaction.Commands == null) {
                mParentTransaction.Commands = new QueryCollection();
            }
            mParentTransaction.Commands.Add( value );
        }

        /// <summary>
        /// A TransactionQuery appends the child to its own Transaction and becomes the child's
        /// parent. Any other query appends to the transaction it belongs to and passes on its own
        /// parent, so End on the child skips past this query.
        /// </summary>
        protected void AppendQueryToTransaction(QueryBase value)
        {
            if (this is TransactionQuery) 
            {
                value.mParentQuery = this;
                ((TransactionQuery)this).Transaction.Commands.Add( value );
            }
            else
            {
                value.mParentQuery = mParentQuery;
                mParentTransaction.Commands.Add( value );
            }
        }

        /// <summary>
        /// Insert and Delete return this query, keeping the chain where it is. Select and Update
        /// return the new query, so conditions can be added to it.
        /// </summary>
        public QueryBase Insert(params Object[] values)
        {
            InsertQuery query = new InsertQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return this;
        }

        public QueryBase Insert(IList values)
        {
            InsertQuery query = new InsertQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return this;
        }

        public SelectQuery Select
        {
            get {
                SelectQuery query = new SelectQuery();
                query.Processor = mProcessor;
                this.AppendQueryToTransaction( query );
                return query;
            }
        }

        public UpdateQuery Update(params Object[] values)
        {
            UpdateQuery query = new UpdateQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return query;
        }

        public UpdateQuery Update(IList values)
        {
            UpdateQuery query = new UpdateQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return query;
        }
        
        public QueryBase Delete(params Object[] values)
        {
            DeleteQuery query = new DeleteQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return this;
        }

        public QueryBase Delete(IList values)
        {
            DeleteQuery query = new DeleteQuery(values);
            query.Processor = mProcessor;
            this.AppendQueryToTransaction( query );
            return this;
        }

        public virtual TransactionQuery Begin
        {
            get { 
                // To begin a sub-transaction
                TransactionQuery query = new TransactionQuery();
                query.Processor = mProcessor;
                // Inside a transaction query it nests in that query's own transaction.
                if (this is TransactionQuery)
                {
                    this.AppendQueryToTransaction( query );
                    return query;
                }
                if (mParentTransaction == null) 
                {
                    Teltania.Data.Exceptions.InvalidQueryException.Publish(Teltania.Data.Exceptions.DataExceptionConstants.NoParentTransaction);
                }
                query.ParentTransaction = mParentTransaction;
                this.AppendQueryToParent( query );
                // AppendQueryToParent does not set the back link, so it is set here, and End on
                // the new transaction returns to this query.
                query.mParentQuery = this;
                return query;
            }
        }

        public virtual QueryBase End
        {
            get { 
                QueryBase query = null;
                // A top-level query returns itself, so calling End on it leaves the chain on the
                // same query.
                if (mParentQuery == null) 
                {
                    // This query is a ordinary one
                    query = this;
                } 
                else 
                {
                    // This query is part of a transaction
                    query = mParentQuery;
                }
                return query;
            }
        }

        public ExecuteResult Execute()
        {
            // Without a processor nothing runs, and the previous result (initially null) is
            // returned.
            if (mProcessor != null)
            {
                resultSet = mProcessor.Execute(this);
            }
            return resultSet;
        }

        public Object Context
        {
            // Follows mParentQuery first, then the parent transaction, so queries in one chain
            // share a value. mContext is used only at a query with neither link. The setter takes
            // the same route.
            get 
            {
                Object ctx = null;
                if (mParentQuery != null) 
                {
                    ctx = mParentQuery.Context;
                }
                else if (mParentTransaction != null)
                {
                    ctx = mParentTransaction.Context;
                }
                else 
                {
                    ctx = mContext;
                }
                return ctx;
            }
            set 
            {
                if (mParentQuery != null) 
                {
                    mParentQuery.Context = value;
                }
                else if (mParentTransaction != null)
                {
                    mParentTransaction.Context = value;
                }
                else 
                {
                    mContext = value;
                }
            }
        }

        public QueryBase Given(Object context)
        {
            // Stores the context through the shared route above and returns this query for
            // chaining.
            this.Context = context;
            return this;
        }
	}
}
