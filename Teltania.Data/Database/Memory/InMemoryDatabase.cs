using System;
using System.Collections;
using Teltania.Data.Mapping;
using Teltania.Data.Query;
using Teltania.Data.Settings;
using Teltania.Logging;
using Teltania.Data.Exceptions;
using Teltania.Application.Sort;

namespace Teltania.Data.Database.Memory
{
	/// <summary>
	/// Keeps objects in lists keyed by their runtime type; transactions, flush and refresh do
	/// nothing here.
	/// </summary>
	public class InMemoryDatabase : AbstractDatabase
	{
		#region Fields

		/// <summary>
		/// Keys are exact runtime types, so an object of a subclass is stored and found under the
		/// subclass, not its base type.
		/// </summary>
		private Hashtable mObjectByTypes = new Hashtable();

		protected bool mSuppressException;
		#endregion 

		#region Public methods
		public override void Initialize(string parameters)
		{
			// We do not need to load any specific initial directives
		}

		public override void Refresh()
		{
			// Nothing to do here
		}

		public override void Flush()
		{
			// Nothing to do here
		}

		public override void Close()
		{
			// Nothing to do here
		}

		/// <summary>
		/// There is no transaction context here; null is passed back to Commit and Cancel.
		/// </summary>
		public override object BeginTransaction()
		{
			return null;
		}

		public override void CommitTransaction(object transactionContext)
		{
		}

		public override void CancelTransaction(object transactionContext)
		{
		}

		/// <summary>
		/// Creates the data structure of an object.
		/// In memory, no structure is required to save objects,
		/// therefore there is no code to create any structure.
		/// </summary>
		/// <param name="objectType"></param>
		public override void CreateStructure(Type objectType, bool keepOldData)
		{
			// The InMemory database does not have any requirement
			// for objects to be registered
		}

		public override void CreateStructure(bool keepOldData)
		{
			// create structure for all the registered object types
			foreach(Type objectType in this.RegisteredTypes)
			{
				this.CreateStructure(objectType, keepOldData);
			}
		}

		/// <summary>
		/// Executes an unknown command. Simply forwards to appropriate command.
		/// </summary>
		/// <param name="command"></param>
		public override ExecuteResult	Execute(QueryBase command)
		{
			// this is the case where we have not explicitly defined a 
			// role for the command
			ExecuteResult ret = null;
			// Insert, update and delete return no result, so only select and transaction queries
			// give a non-null ExecuteResult. Unknown query kinds also return null.
			if(command is InsertQuery)
			{
				Execute((InsertQuery)command);
			}
			else if(command is UpdateQuery)
			{
				Execute((UpdateQuery)command);
			}
			else if(command is DeleteQuery)
			{
				Execute((DeleteQuery)command);
			}
			else if(command is SelectQuery)
			{
				ret = Execute((SelectQuery)command);
			}
			else if(command is TransactionQuery)
			{
				ret = Execute((TransactionQuery)command);
			}
			return ret;
		}


		/// <summary>
		/// There is no requirement to populate any meta-data for the inmemory database
		/// </summary>
		/// <param name="values"></param>
		public override void InsertObjects(params object[] values)
		{
			foreach(object obj in values)
			{
				OnInsert(obj);
			}
		}

		/// <summary>
		/// There is no requirement to populate any meta-data for the inmemory database
		/// </summary>
		/// <param name="values"></param>
		public override void InsertObjects(IList values)
		{
			foreach(object obj in values)
			{
				OnInsert(obj);
			}
		}

		public override void UpdateObjects(params object[] values)
		{
			foreach(object obj in values)
			{
				OnUpdate(obj);
			}

		}

		public override void UpdateObjects(IList values)
		{
			foreach(object obj in values)
			{
				OnUpdate(obj);
			}
		}

		public override void DeleteObjects(params object[] values)
		{
			foreach(object obj in values)
			{
				OnDelete(obj);
			}
		}

		public override void DeleteObjects(IList values)
		{
			foreach(object obj in values)
			{
				OnDelete(obj);
			}
		}

		/// <summary>
		/// With no condition the stored list itself is returned, so changes made by the caller
		/// change the store; a filtered result is a new list.
		/// </summary>
		public override IList SelectObjects(Type objectType, Condition condition)
		{
			IList ret = new ArrayList();
			IList values = GetObjects(objectType);
			if(condition == null)
			{
				ret = values;
			}
			else
			{
				foreach(object val in values)
				{
					if(Condition.Match(val, condition) == true)
					{
						ret.Add(val);
					}
				}
			}
			return ret;
		}
		#endregion 

		#region Role-based methods
		/// <summary>
		/// Null insert clause is reported through NoValueInQueryException unless exceptions are
		/// suppressed; nothing is inserted in that case.
		/// </summary>
		protected virtual void Execute(InsertQuery command)
		{
			object val = command.InsertClause;
			if(command.InsertClause == null)
			{
				if (this.mSuppressException == false)
				{
					Teltania.Data.Exceptions.NoValueInQueryException.Publish();
				}
			}
			else
			{
				// The insert clause must be an IList, otherwise the cast throws.
				this.InsertObjects((IList)val);
			}
		}

		protected virtual void Execute(UpdateQuery command)
		{
			if(command.UpdateClause == null)
			{
				if (this.mSuppressException == false)
				{
					Teltania.Data.Exceptions.NoValueInQueryException.Publish();
				}
				return;
			}
			IList objs = (IList)command.UpdateClause;
			if(command.WhereClause == null)
			{
				this.UpdateObjects(objs);
			}
			else
			{
				// As in SQL, the chosen fields (all but the identifiers when none are chosen) of
				// every stored object that matches the condition take the given object's values.
				foreach(object val in objs)
				{
					AttributeMap[] attribs = GetAttributes(val.GetType(), command.FieldClause);
					foreach(object ob in this.SelectObjects(val.GetType(), command.WhereClause))
					{
						foreach(AttributeMap attrib in attribs)
						{
							if(attrib.IsIdentifier == false)
							{
								this.mMapper.SetObjectAttributeValue(ob, attrib, this.mMapper.GetObjectAttributeValue(val, attrib));
							}
						}
					}
				}
			}
		}

		protected virtual void Execute(DeleteQuery command)
		{
			if(command.DeleteClause == null && command.FromClause == null)
			{
				if (this.mSuppressException == false)
				{
					Teltania.Data.Exceptions.NoValueInQueryException.Publish();
				}
				return;
			}
			IList obj;
			if(command.DeleteClause != null)
			{
				obj = (IList)command.DeleteClause;
				this.DeleteObjects(obj);
			}
			else
			{
				// Deleting by type without a condition empties the stored list in place, removing
				// every object of that exact type.
				IList objs = this.GetObjects((Type)command.FromClause);
				Condition where = command.WhereClause;
				if(where == null)
				{
					objs.Clear();
				}
				else
				{
					// Matches are gathered first because removing from objs while enumerating it
					// would throw.
					IList objsToDel = new ArrayList();
					foreach(object ob in objs)
					{
						if(Condition.Match(ob, where) == true)
						{
							objsToDel.Add(ob);
						}
					}
					if(objsToDel.Count > 0)
					{
						this.DeleteObjects(objsToDel);
					}
				}
			}
		}

		protected virtual ExecuteResult SelectSingleEntity(ObjectMap entity, SelectQuery command)
		{
			IList ret = null;
			Condition cond = command.WhereClause;
			Type objType = entity.ObjectEntity;
			ret = this.SelectObjects(objType, cond);
			// As in SQL, a row whose chosen fields (Fields, else the Distinct names, else all)
			// repeat an earlier row's is dropped.
			if(command.HasDistinct)
			{
				AttributeMap[] attribs = GetAttributes(objType, command.SelectedFields);
				ArrayList rows = new ArrayList();
				foreach(object val in ret)
				{
					bool repeated = false;
					for(int i = 0; i < rows.Count && repeated == false; i++)
					{
						repeated = true;
						foreach(AttributeMap attrib in attribs)
						{
							repeated &= object.Equals(this.mMapper.GetObjectAttributeValue(val, attrib), this.mMapper.GetObjectAttributeValue(rows[i], attrib));
						}
					}
					if(repeated == false)
					{
						rows.Add(val);
					}
				}
				ret = rows;
			}
			// Order, skip and take work on a copy, so the stored list keeps its order.
			if(command.OrderByClause != null || command.ItemsToSkip > 0 || command.ItemsToTake > -1)
			{
				ArrayList page = new ArrayList(ret);
				if(command.OrderByClause != null)
				{
					Sorter sorter = new Sorter();
					for(int i = 0; i < command.OrderByClause.Count; i++)
					{
						sorter.SetDirection(command.OrderByClause[i].FieldName, command.OrderByClause[i].Direction);
					}
					sorter.Sort(page);
				}
				int skip = Math.Min(Math.Max(command.ItemsToSkip, 0), page.Count);
				int take = page.Count - skip;
				if(command.ItemsToTake > -1 && command.ItemsToTake < take)
				{
					take = command.ItemsToTake;
				}
				ret = page.GetRange(skip, take);
			}

			return new ExecuteResult(ret);
		}

		protected virtual ExecuteResult SelectMultiEntity(ObjectMap[] entities, SelectQuery command)
		{
			// we cannot select from multiple entities in inmemory db
			throw new NotSupportedException("Sorry multi-table selection is not yet supported");
		}

		protected virtual ExecuteResult Execute(SelectQuery command)
		{
			ExecuteResult ret = null;
			if(command.FromClause == null)
			{
				if (this.mSuppressException == false)
				{
					Teltania.Data.Exceptions.QuerySyntaxException.Publish(DataExceptionConstants.EntityNotSpecified);
				}
				return new ExecuteResult(new ArrayList());
			}
			ObjectMap[] entities = new ObjectMap[command.FromClause.Count];
			for(int i = 0; i < command.FromClause.Count; i++)
			{
				entities[i] = this.mMapper.GetEntity((Type)command.FromClause[i]);
			}
			// Only a one-entity select is handled; several entities go to SelectMultiEntity, which
			// throws here.
			if(entities.Length == 1)
			{
				ret = this.SelectSingleEntity(entities[0], command);
			}
			else
			{
				ret = this.SelectMultiEntity(entities, command);
			}
			return ret;
		}

		protected virtual ExecuteResult Execute(TransactionQuery command)
		{
			ExecuteResult ret = null;
			object ctx = this.BeginTransaction();
			QueryCollection coll = command.Transaction.Commands;
			// Errors must surface inside the batch so the catch can cancel; the old setting is
			// saved to be put back afterwards.
			bool tmp = DataTierSettings.SilentError;
			DataTierSettings.SilentError = false;
			try
			{
				for(int i = 0; i < coll.Count; i++)
				{
					ExecuteResult res = this.Execute(coll[i]);
					ret = ProcessResult(ret, res);
				}
				this.CommitTransaction(ctx);
				// The setting is only written back when it was true, because it was set to false
				// above and is already false otherwise.
				if(tmp == true)
				{
					DataTierSettings.SilentError = tmp;
				}
			}
			catch(Exception ex)
			{
				this.CancelTransaction(ctx);
				if(tmp == true)
				{
					DataTierSettings.SilentError = tmp;
				}
				if (this.mSuppressException == false)
				{
					if(DataTierSettings.AutoPublishError == true)
					{
						Log.Error(ex);
					}
					// When errors were silent before the batch, the exception is swallowed and the
					// last result so far is returned.
					if(tmp == false)
					{
						// throw ex resets the stack trace to this line.
						throw ex;
					}
				}
			}
			return ret;
		}
		#endregion 

		#region Action methods

		protected virtual void OnInsert(object value)
		{
			if(value != null)
			{
				Type objType = value.GetType();
				// The type's stored objects are loaded first, so an XmlDatabase that inserts before
				// reading keeps the rows of that type's file.
				GetObjects(objType).Add(value);
				// IsRegistered already registers the type when AutoRegister is on, so this branch
				// is normally not taken.
				if(IsRegistered(objType) == false && this.AutoRegister == true)
				{
					Register(objType);
				}
			}
		}

		/// <summary>
		/// Objects are held by reference, so an updated object is already current in the store.
		/// </summary>
		protected virtual void OnUpdate(object value)
		{
		}

		protected virtual void OnDelete(object value)
		{
			if(value != null)
			{
				Type objType = value.GetType();
				IList objs = GetObjects(objType);
				// Removal uses Equals of the object; with the default reference equality only the
				// same instance is removed.
				objs.Remove(value);
			}
		}
		#endregion 

		#region Result processor
		/// <summary>
		/// while processing multiple query commands, sometimes you will receive multiple results
		/// from execution of individual select statements. This method returns the last value
		/// returned from the last query. If you require to process that old results you can simply
		/// override this method.
		/// </summary>
		/// <param name="oldResult"></param>
		/// <param name="newResult"></param>
		/// <returns></returns>
		protected virtual ExecuteResult ProcessResult(ExecuteResult oldResult, ExecuteResult newResult)
		{
			// Keeps the last non-null result: a select followed by an insert still returns the
			// select's data.
			ExecuteResult ret = oldResult;
			if(newResult != null)
			{
				ret = newResult;
			}
			return ret;
		}
		#endregion 

		#region Helper methods

		/// <summary>
		/// Caches whatever OnGetObjects supplies, or a new empty list when nothing is found, so
		/// loading happens once per type. Reading a type for the first time registers it when
		/// AutoRegister is on.
		/// </summary>
		protected IList GetObjects(Type objectType)
		{
			IList ret = null;
			if(mObjectByTypes.Contains(objectType) == true)
			{
				ret = (IList)mObjectByTypes[objectType];
			}
			else
			{
				IsRegistered(objectType);
				ret = OnGetObjects(objectType);
				if(ret == null)
				{
					ret = new ArrayList();
				}
				mObjectByTypes.Add(objectType, ret);
			}
			return ret;
		}

		/// <summary>
		/// The attributes named in fields, or all of the type's when fields is null.
		/// </summary>
		private AttributeMap[] GetAttributes(Type objectType, IList fields)
		{
			AttributeMap[] attribs = this.mMapper.GetAttributes(objectType);
			if(fields != null)
			{
				attribs = new AttributeMap[fields.Count];
				for(int i = 0; i < attribs.Length; i++)
				{
					attribs[i] = this.mMapper.GetAttribute(objectType, fields[i].ToString());
				}
			}
			return attribs;
		}

		protected virtual IList OnGetObjects(Type objectType)
		{
			return null;
		}
		#endregion 
	}
}
