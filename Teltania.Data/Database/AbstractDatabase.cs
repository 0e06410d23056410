/*
 * Defines a database as abstract storage operations for each backend, plus a table of registered
 * object types and a set of query builders. Each builder member creates a new query on every call
 * and sets its Processor to this database, so the query can later be run against it. The base
 * class keeps no record of the queries it builds. Types are held in a hashtable keyed by type.
 * IsRegistered adds an unknown type on lookup while AutoRegister is true, which is its starting
 * value.
 */
using System;
using System.Collections;
using Teltania.Data.Mapping;
using Teltania.Data.Query;

namespace Teltania.Data.Database
{
	public abstract class AbstractDatabase : IDatabase, IQueryProcessor
	{
		#region abstract implementations
		public abstract void	Initialize(string parameters);

		public abstract void	Refresh();

		public abstract void	Flush();

		public abstract void	Close();

		/// <summary>
		/// Returns a context that the caller passes unchanged to CommitTransaction or
		/// CancelTransaction; a backend with nothing to track may return null.
		/// </summary>
		public abstract object BeginTransaction();

		public abstract void CommitTransaction(object transactionContext);

		public abstract void CancelTransaction(object transactionContext);

		public abstract void	CreateStructure(Type objectType, bool keepOldData);

		public abstract void	CreateStructure(bool keepOldData);

		public abstract ExecuteResult	Execute(QueryBase command);

		public abstract void InsertObjects(params object[] values);

		public abstract void InsertObjects(IList values);

		public abstract IList SelectObjects(Type objectType, Condition condition);
		#endregion 

		#region Actions
		public abstract void UpdateObjects(params object[] values);

		public abstract void UpdateObjects(IList values);

		public abstract void DeleteObjects(params object[] values);

		public abstract void DeleteObjects(IList values);
		#endregion 

		#region Properties
		/// <summary>
		/// Starts as a ReflectionDataMapper; the setter stores whatever it is given.
		/// </summary>
		protected IDataMapper mMapper = new ReflectionDataMapper();

		public IDataMapper Mapper
		{
			get 
			{
				return mMapper;
			}
			set 
			{
				mMapper = value;
			}
		}
		#endregion 

		#region Registration

		/// <summary>
		/// Each type is stored as both key and value, and the ContainsKey checks in Register and
		/// Unregister make repeated calls harmless.
		/// </summary>
		private Hashtable mRegisteredObjectTypes = new Hashtable();

		private bool mAutoRegister = true;

		public virtual bool AutoRegister
		{
			get
			{
				return mAutoRegister;
			}
			set
			{
				mAutoRegister = value;
			}
		}
		
		/// <summary>
		/// Answers true for a type already added. While AutoRegister is on it also adds an unknown
		/// type and answers true, so false comes back only for an unregistered type with
		/// AutoRegister off.
		/// </summary>
		protected bool IsRegistered(Type ObjectType)
		{
			bool ret = false;
			if(mRegisteredObjectTypes.ContainsKey(ObjectType) == true)
			{
				ret = true;
			}
			else if(mAutoRegister == true)
			{
				Register(ObjectType);
				ret = true;
			}
			return ret;
		}

		public virtual void Register(Type objectType)
		{
			if(mRegisteredObjectTypes.ContainsKey(objectType) == false)
			{
				mRegisteredObjectTypes.Add(objectType, objectType);
			}
		}

		public virtual void Unregister(Type objectType)
		{
			if(mRegisteredObjectTypes.ContainsKey(objectType) == true)
			{
				mRegisteredObjectTypes.Remove(objectType);
			}
		}

		/// <summary>
		/// Copies the values into a new array on each read, in hashtable order rather than
		/// registration order.
		/// </summary>
		public Type[] RegisteredTypes
		{
			get
			{
				Type[] ret = new Type[mRegisteredObjectTypes.Count];
				int i = 0;
				foreach(object obj in mRegisteredObjectTypes.Values)
				{
					ret[i] = (Type)obj;
					i++;
				}
				return ret;
			}
		}
		#endregion 

		#region IQueryProcessor Members

		public TransactionQuery Begin
		{
			get
			{
				TransactionQuery ret = new TransactionQuery();
				ret.Processor = this; 
				return ret;
			}
		}

		public virtual InsertQuery Insert(params object[] values)
		{
			InsertQuery ret = new InsertQuery(values);
			ret.Processor = this;
			return ret;
		}

		public virtual InsertQuery Insert(IList values)
		{
			InsertQuery ret = new InsertQuery(values);
			ret.Processor = this;
			return ret;
		}

		public virtual SelectQuery Select
		{
			get
			{
				SelectQuery ret = new SelectQuery();
				ret.Processor = this;
				return ret;
			}
		}

		public virtual UpdateQuery Update(params object[] values)
		{
			UpdateQuery ret = new UpdateQuery(values);
			ret.Processor = this;
			return ret;
		}

		public virtual UpdateQuery Update(IList values)
		{
			UpdateQuery ret = new UpdateQuery(values);
			ret.Processor = this;
			return ret;
		}

		public virtual DeleteQuery Delete(params object[] values)
		{
			DeleteQuery ret = new DeleteQuery(values);
			ret.Processor = this;
			return ret;
		}

		public virtual DeleteQuery Delete(IList values)
		{
			DeleteQuery ret = new DeleteQuery(values);
			ret.Processor = this;
			return ret;
		}

		/// <summary>
		/// Builds a delete without values, for a query that names a target type and condition
		/// instead of listing objects.
		/// </summary>
		public virtual DeleteQuery Delete()
		{
			DeleteQuery ret = new DeleteQuery();
			ret.Processor = this;
			return ret;
		}
		#endregion 
	}
}
