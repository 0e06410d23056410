/*
 * Query that owns a Transaction, created with the query, so that queries chained after Begin
 * collect there instead of in the enclosing transaction.
 */
using Teltania;
using Teltania.Collections;
using Teltania.Data;
using Teltania.Exceptions;

namespace Teltania.Data.Query
{
	public class TransactionQuery : QueryBase
	{
        private Transaction mTransaction = new Transaction();
        
        public Transaction Transaction
        {
            get { return mTransaction; }
            set { mTransaction = value; }
        }

        public TransactionQuery()
        {
        }
	}
}
