/*
 * Declares the database contract: setup from a parameter string, type registration and schema
 * creation, object-handle transactions, and insert, select, update and delete through methods that
 * return nothing or ones that return query objects.
 */
using System;
using System.Collections;
using Teltania.Data.Query;
using Teltania.Data;
using Teltania.Data.Mapping;
using Teltania.Data.Database;


namespace Teltania.Data
{
	public enum CacheMode
	{
		All,
		Manual,
		None
	}

	/// <summary>
	/// Summary description for IDatabase.
	/// </summary>
	public interface IDatabase : IQueryProcessor
	{
		void Initialize(string parameters);
		
		void Refresh ();
		void Flush ();
		void Close();
		
		/// <summary>
		/// A transaction is identified by the opaque object BeginTransaction returns, which is the
		/// value CommitTransaction and CancelTransaction take back.
		/// </summary>
		object BeginTransaction();
		void CommitTransaction(object transactionContext);
		void CancelTransaction(object transactionContext);

		void Register (System.Type objectType);
		void Unregister(System.Type objectType);
		System.Type[] RegisteredTypes {get;}
		
		void CreateStructure (System.Type objectType, bool keepOldData);
		void CreateStructure (bool keepOldData);

		TransactionQuery Begin	{	get; }

		/// <summary>
		/// Each write has a void ...Objects form and a form returning a query object for the same
		/// values.
		/// </summary>
		void InsertObjects (params object[] values);
		void InsertObjects (IList values);
		InsertQuery	Insert (params object[] values);
		InsertQuery	Insert (IList values);

		IList	SelectObjects		(System.Type objectType, Condition condition);
		SelectQuery	Select	{	get; }
		
		void UpdateObjects 		(params object[] values);
		void UpdateObjects		(IList values);
		UpdateQuery Update		(params object[] values);
		UpdateQuery Update		(IList values);
		
		void DeleteObjects		(params object[] values);
		void DeleteObjects	(IList values);
		DeleteQuery Delete		(params object[] values);
		DeleteQuery Delete		(IList values);
		DeleteQuery Delete		();
	}
}
