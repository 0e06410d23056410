using System;
using System.Data;
using System.Text;

using Teltania;
using Teltania.Collections;
using Teltania.Data;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Query;
using Teltania.Data.Settings;
using Teltania.Data.Database.Sql;
using Teltania.Data.Database.Sql.Dialect;

using IList = System.Collections.IList;


namespace Teltania.Data.Database.Sql.MySql
{
	/// <summary>
	/// MySqlDatabase provides an SQL database implementation for MySql.
	/// </summary>
	public class MySqlDatabase : AbstractSqlDatabase
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public MySqlDatabase()
		{
			// MySQL dialect supplies backtick quoting, "?" parameter prefix and auto_increment
			// keyword used when building commands.
			Dialect = new MySqlDialect();
			// Each operation closes its connection when done rather than holding it open between
			// calls.
			AlwaysCloseConnection = true;
		}


		/// <summary>
		/// No per-object cache is kept here, so there is nothing to reload.
		/// </summary>
		public override void Refresh()
		{
		}

		/// <summary>
		/// Writes go straight to the database, so there is nothing buffered to flush.
		/// </summary>
		public override void Flush()
		{
		}

		/// <summary>
		/// Implement this to define the process for inserting an object.
		/// </summary>
		/// <param name="value">The object to insert.</param>
		/// <param name="command">The command to insert the object.</param>
		/// <param name="entity">The entity definition for the object to insert.</param>
		/// <param name="attributes">The attribiutes to save for the object.</param>
		/// <param name="hasAuto">Does the object have an attribute marked as IsIdentifier = true, Auto = true</param>
		protected override void OnInsertObject(object value, IDbCommand command, Teltania.Data.Mapping.ObjectMap entity, Teltania.Data.Mapping.AttributeMap[] attributes, bool hasAuto) 
		{
			// identity support
			if(hasAuto)
			{
				// The first attribute marked IsIdentifier receives the generated key; any later
				// identifier attributes are left untouched.
				Teltania.Data.Mapping.AttributeMap primaryKey = null;
				int i;
				for(i = 0; i < attributes.Length; i ++)
				{
					if(attributes[i].IsIdentifier) 
					{
						primaryKey = attributes[i];
						break;
					}
				}

				// With auto keys requested but no identifier mapped there is nowhere to store the
				// new key, so this is reported before the command runs.
				if(primaryKey == null)
				{
					NoIdentifierException.Publish(entity.ObjectEntity);
				}
				
				// The key query is appended to the insert so both run in one round trip on the
				// same connection; LAST_INSERT_ID is per connection, so running it separately on
				// another connection would not return this row's key.
				command.CommandText += "SELECT LAST_INSERT_ID() FROM " + entity.DataEntity + ";";
				// ExecuteScalar returns the first column of the first row, which after this batch
				// is the generated key.
				object val = this.ExecuteScalar(command, false);
				if(val != null)
				{
					// The key is narrowed to int, so a bigint auto_increment value above
					// Int32.MaxValue overflows here.
					int identity = System.Convert.ToInt32(val);
					mMapper.SetObjectAttributeValue(value, primaryKey, identity);
				}
			}
			else
			{
				// Without an auto key the insert needs no key read-back, so the base insert
				// handles it.
				base.OnInsertObject (value, command, entity, attributes, hasAuto);
			}
		}

		protected override void Execute(DeleteQuery command)
		{
			// one or the other must be present
			if(command.DeleteClause == null && command.FromClause == null && !this.mSuppressException) NoValueInQueryException.Publish();

			// delete has been explicitly stated, just delete those objects
			IList objects;
			// An explicit object list takes precedence; FromClause and WhereClause are then
			// ignored.
			if(command.DeleteClause != null)
			{
				objects = (IList)command.DeleteClause;
				this.DeleteObjects(objects);
				return;
			}

			// prepare the command and execute
			Teltania.Data.Mapping.ObjectMap entity = mMapper.GetEntity((Type)command.FromClause);
			StringBuilder commandText = new StringBuilder();
			ArrayList parameterValues = new ArrayList();
			// Fills parameterValues in the same order as the placeholders written into
			// commandText.
			BuildDeleteRecordClause(entity, command.WhereClause, commandText, parameterValues);
			IDbCommand sqlCmd = this.Dialect.CreateCommand();
			sqlCmd.CommandText = commandText.ToString();

			// apply the parameter values for the where clause
			for(int i = 0; i < parameterValues.Count; i ++)
			{
				// Names must match those the clause builder wrote: prefix "?" then "con" and the
				// index, e.g. "?con0", "?con1". A null value in the list throws on GetType.
				IDataParameter param = this.Dialect.CreateParameter(this.Dialect.SqlStrings.ParameterStart + "con" + i.ToString(), parameterValues[i].GetType());
				param.Value = parameterValues[i];
				sqlCmd.Parameters.Add(param);
			}
			this.ExecuteNonQuery(sqlCmd, true);
		}

		/// <summary>
		/// Selects the objects that match the specified Condition.
		/// </summary>
		/// <param name="objectType">The type of object to retrieve.</param>
		/// <param name="condition">The criteria to match objects against.</param>
		/// <returns>An IList of objects of the specified type that match the specified criteria.</returns>
		public override IList SelectObjects(Type objectType, Teltania.Data.Condition condition)
		{
			IList objList = null;

			ArrayList parameterValues = new ArrayList();
			StringBuilder commandText = new StringBuilder();		
			Teltania.Data.Mapping.ObjectMap entity = mMapper.GetEntity(objectType);
			Teltania.Data.Mapping.AttributeMap[] attributes = mMapper.GetAttributes(objectType);
			base.BuildSelectOneEntityClause(entity, attributes, condition, commandText, parameterValues, null);
			IDbCommand command = this.Dialect.CreateCommand();
			command.CommandText = commandText.ToString();
			// A null condition yields no placeholders, so parameters are only bound when one was
			// given.
			if(condition != null) 
			{
				for(int i = 0; i < parameterValues.Count; i ++)
				{
					IDataParameter param = this.Dialect.CreateParameter(this.Dialect.SqlStrings.ParameterStart + "con" + i, parameterValues[i].GetType());
					param.Value = parameterValues[i];
					command.Parameters.Add(param);
				}
			}

			// Passing true lets the reader method dispose the command once the rows are read.
			objList = this.ExecuteReaderOneEntity(entity, attributes, command, true);

			return objList;
		}

		/// <summary>
		/// Executes the command on a single object and returns the results.
		/// </summary>
		/// <param name="entity">The object definition.</param>
		/// <param name="attributes">The attribute definitions.</param>
		/// <param name="command">The command to execute.</param>
		/// <returns>An IList containing the retrieved objects.</returns>
		protected IList ExecuteReaderOneEntity(ObjectMap entity, AttributeMap[] attributes, IDbCommand command, bool disposeCommand)
		{
			IList objects = null;

			// When ThreadSafe, reads are serialised on mSyncRoot; the exception is captured inside
			// the lock and rethrown after it is released.
			if(ThreadSafe)
			{
				Exception exception = null;

				lock(mSyncRoot) 
				{
					try
					{
						objects =  DoExecuteReaderOneEntity(entity, attributes, command, disposeCommand);
					}
					catch(Exception ex)
					{
						exception = ex;
					}
				}

				if (exception != null) 
				{
					// Rethrowing the captured exception this way resets its stack trace to this
					// line.
					throw exception;
				}
			}
			else
			{
				objects =  DoExecuteReaderOneEntity(entity, attributes, command, disposeCommand);
			}

			return objects;
		}

		/// <summary>
		/// Executes the command on a single object and returns the results.
		/// </summary>
		/// <param name="entity">The object definition.</param>
		/// <param name="attributes">The attribute definitions.</param>
		/// <param name="command">The command to execute.</param>
		/// <returns>An IList containing the retrieved objects.</returns>
		private IList DoExecuteReaderOneEntity(ObjectMap entity, AttributeMap[] attributes, IDbCommand command, bool disposeCommand)
		{
			IList objects = null;
			ArrayList list = new ArrayList();
			// The list is typed to the mapped object so callers get items of that type.
			list.ItemType = entity.ObjectEntity;
			objects = list;
			PrepareConnection();
			command.Connection = Connection;

			IDataReader reader = null;
			if(Teltania.Data.Settings.DataTierSettings.LogCommand) LogCommand(command);
			try
			{
				reader = command.ExecuteReader();
				if(reader != null)
				{
					while(reader.Read())
					{
						// Each row becomes a new instance, so the mapped type needs a public
						// parameterless constructor.
						object instance = Activator.CreateInstance(entity.ObjectEntity);
						// Columns are read by position, so the select must list columns in the
						// same order as attributes.
						for(int i = 0; i < attributes.Length; i ++)
						{
							// we may have a problem with a null value for a bool type...
							if(attributes[i].ObjectAttributeType == typeof(bool)) 
							{
								// GetBoolean and GetGuid throw on NULL, so a NULL column is read as
								// DBNull and skipped.
								object val = reader.IsDBNull(i) ? System.DBNull.Value : (object)reader.GetBoolean(i);
								if(val != null && val != System.DBNull.Value)
								{
									mMapper.SetObjectAttributeValue(instance, attributes[i], val);
								}
							}
							else if(attributes[i].ObjectAttributeType == typeof(Guid))
							{
								object val = reader.IsDBNull(i) ? System.DBNull.Value : (object)reader.GetGuid(i);
								if(val != null && val != System.DBNull.Value)
								{
									mMapper.SetObjectAttributeValue(instance, attributes[i], val);
								}
							}
							else 
							{ 		
								object val = reader.GetValue(i);
								// NULL columns leave the attribute at its constructor default.
								if(val != null && val != System.DBNull.Value)
								{
									mMapper.SetObjectAttributeValue(instance, attributes[i], val);
								}
							}
						}
						objects.Add(instance);
					}
				}
			}
			catch(Exception ex) 
			{
				// With exceptions suppressed, or SilentError set, a failed read returns the rows
				// gathered so far, possibly none.
				if(!mSuppressException)
				{
					DataExceptionBase error = this.Dialect.ParseException(ex);
					
					// if we are set to log the command in the log for errors
					if(Teltania.Data.Settings.DataTierSettings.AutoPublishError) 
					{
						// When command logging is on, the failing command is logged instead of the
						// error itself.
						if(Teltania.Data.Settings.DataTierSettings.LogCommand) LogCommand(command);
						else Log.Error(error);
					}
					if(!Teltania.Data.Settings.DataTierSettings.SilentError) throw error;
				}
			}
			finally
			{
				if(reader != null) 
				{
					reader.Close();
				}
				if(command != null) 
				{
					if(disposeCommand)
					{
						command.Dispose();
					}
				}
				CleanupConnection();
			}
			return objects;
		}

		private void LogCommand(System.Data.IDbCommand command)
		{
			// Commands with parameters are logged as a bracketed block with one line per
			// parameter; plain text otherwise.
			if(command.Parameters != null && command.Parameters.Count > 0)
			{
				object guid = Log.Start(command.CommandText);
				if(command.Parameters != null)
				{
					foreach(IDataParameter param in command.Parameters)
					{
						if(param.Value == null)
						{
							Log.Debug(string.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}", param.ParameterName, "[null]", param.DbType, param.Direction));
						}
						else if(param.Value is string && ((string) param.Value).Equals(string.Empty))
						{
							Log.Debug(string.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}", param.ParameterName, "[empty]", param.DbType, param.Direction));
						}
						else 
						{
							Log.Debug(string.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}", param.ParameterName, param.Value, param.DbType, param.Direction));
						}
					}
				}
				Log.End(guid);
			}
			else 
			{
				Log.Debug(command.CommandText);
			}
		}

		/// <summary>
		/// Executes a select query for a single entity.
		/// </summary>
		/// <param name="entity">The entity to retrieve objects from.</param>
		/// <param name="command">The commmand that will be executed.</param>
		/// <returns>The results of the query.</returns>
		protected override Teltania.Data.ExecuteResult SelectSingleEntity(Teltania.Data.Mapping.ObjectMap entity, SelectQuery command)
		{
			// prepare the command and execute
			ArrayList parameterValues = new ArrayList();
			StringBuilder commandText = new StringBuilder();
			Teltania.Data.Mapping.AttributeMap[] attrbutes = null;
			// No field list means the Distinct names, else all mapped attributes; otherwise only
			// the named fields, in the order given, which also fixes the column order read back.
			IList fields = command.SelectedFields;
			if(fields == null)
			{
				attrbutes = mMapper.GetAttributes(entity.ObjectEntity);
			}
			else
			{
				attrbutes = new Teltania.Data.Mapping.AttributeMap[fields.Count];
				for(int i = 0; i < fields.Count; i ++)
				{
					attrbutes[i] = mMapper.GetAttribute(entity.ObjectEntity, fields[i].ToString());
				}
			}
			IDbCommand sqlCmd = this.Dialect.CreateCommand();
			BuildSelectOneEntityClause(entity, attrbutes, command.WhereClause, commandText, parameterValues, command);
			sqlCmd.CommandText = commandText.ToString();
			for(int i = 0; i < parameterValues.Count; i ++)
			{
				IDataParameter param = this.Dialect.CreateParameter(this.Dialect.SqlStrings.ParameterStart + "con" + i.ToString(), parameterValues[i].GetType());
				param.Value = parameterValues[i];
				sqlCmd.Parameters.Add(param);
			}
			IList list = this.ExecuteReaderOneEntity(entity, attrbutes, sqlCmd, true);
			return new Teltania.Data.ExecuteResult(list);
		}

		/// <summary>
		/// Adds MySQL's LIMIT/OFFSET for Take and Skip; a Skip alone takes all remaining rows.
		/// </summary>
		protected override void BuildSelectOneEntityClause(ObjectMap entity, AttributeMap[] attributes, Condition criteria, StringBuilder buffer, ArrayList valueStack, SelectQuery query)
		{
			base.BuildSelectOneEntityClause(entity, attributes, criteria, buffer, valueStack, query);
			if(query != null && (query.ItemsToTake > -1 || query.ItemsToSkip > -1))
			{
				string param = this.Dialect.SqlStrings.ParameterStart + "con";
				buffer.Append(" LIMIT " + param + valueStack.Count);
				valueStack.Add(query.ItemsToTake > -1 ? query.ItemsToTake : long.MaxValue);
				buffer.Append(" OFFSET " + param + valueStack.Count);
				valueStack.Add(Math.Max(query.ItemsToSkip, 0));
			}
		}
	}
}
