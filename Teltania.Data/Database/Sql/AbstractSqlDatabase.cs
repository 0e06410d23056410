/*
 * Maps objects to database tables through ADO.NET interfaces. A dialect object supplies
 * connections, commands, parameters, SQL keyword strings and exception translation, and a mapper
 * supplies each type's table, column and identifier metadata. Every public operation writes SQL
 * text into a StringBuilder, attaches one parameter per mapped column or condition value, and
 * passes the command to an Execute* wrapper. The wrapper can serialize on a lock shared by all
 * instances, opens the single cached connection on demand, enlists any open transaction, runs the
 * command, and closes the connection afterwards when configured to. Dialect must be assigned
 * before any connection, command or SQL-building work, because every one of those steps reads it.
 */
using System;
using System.Data;
using System.Text;
using Teltania;
using Teltania.Data;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Query;
using Teltania.Data.Database.Sql.Dialect;
using Teltania.Data.Settings;
using Teltania.Collections;
using IList = System.Collections.IList;

namespace Teltania.Data.Database.Sql
{
	/// <summary>
	/// Each instance owns one connection and at most one open transaction, and every command built
	/// here runs on that connection.
	/// </summary>
	public abstract class AbstractSqlDatabase : AbstractDatabase
	{
		/// <summary>
		/// Only stored here; it is copied into the connection each time PrepareConnection opens it,
		/// so a change takes effect at the next open.
		/// </summary>
		string mConnectionString = "";
		/// <summary>
		/// When true, each Execute* wrapper runs its Do* worker inside a lock on the static
		/// mSyncRoot, so commands from all instances run one at a time.
		/// </summary>
		bool mThreadSafe = true;
		/// <summary>
		/// Dialect keyword and punctuation strings, cached by the Dialect setter and read by every
		/// Build* method.
		/// </summary>
		SqlDialectStrings sql;
		ISqlDialect mDialect;
		/// <summary>
		/// Created lazily through the dialect and then reused; Close and Initialize set it back to
		/// null so the next use creates a new one.
		/// </summary>
		IDbConnection mConnection;
		/// <summary>
		/// When true, CleanupConnection closes the connection after each command, unless a
		/// transaction is open.
		/// </summary>
		bool mAlwaysCloseConnection;

	#region connection and command execution

		/// <summary>
		/// Writes the command text to the log. When there are parameters, one debug line per
		/// parameter is written between Log.Start (with the command text) and Log.End. Null values
		/// and empty strings get markers, so they can be told apart from a value that prints as
		/// nothing.
		/// </summary>
		private void LogCommand(IDbCommand command)
		{
			// if we have any parameters, we will log them too
			if (command.Parameters != null && command.Parameters.Count > 0)
			{
				object logKeeper = Log.Start(command.CommandText);
				// first the command parameter
				if (command.Parameters != null)
				{
					foreach (IDataParameter param in command.Parameters)
					{
						if (param.Value == null)
						{
							Log.Debug(String.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}",
								param.ParameterName, "[null]", param.DbType, param.Direction));
						}
						else
						{
							if (param.Value is string && ((string)param.Value).Equals(String.Empty))
							{
								Log.Debug(String.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}",
									param.ParameterName, "[empty]", param.DbType, param.Direction));
							}
							else
							{
								Log.Debug(String.Format("         Param: {0} - Value: {1} - Type: {2} - Direction: {3}",
									param.ParameterName, param.Value, param.DbType, param.Direction));
							}
						}
					}
				}
				Log.End(logKeeper);
			}
			else
			{
				Log.Debug(command.CommandText);
			}
		}

		/// <summary>
		/// Assigning a non-null dialect also refreshes the cached sql strings; assigning null
		/// leaves the previous strings in place.
		/// </summary>
		public ISqlDialect Dialect
		{
			get
			{
				return mDialect;
			}
			set
			{
				mDialect = value;
				if (mDialect != null)
				{ sql = mDialect.SqlStrings; }
			} // set
		} // Dialect

		protected string ConnectionString
		{
			get
			{
				return mConnectionString;
			} // get
			set
			{
				mConnectionString = value;
			} // set
		} // ConnectionString

		/// <summary>
		/// Creates the connection on first access but neither opens it nor sets its connection
		/// string; PrepareConnection does both.
		/// </summary>
		protected IDbConnection Connection
		{
			get
			{
				if (mConnection == null)
				{ mConnection = mDialect.CreateConnection(); }
				return mConnection;
			} // get
		} // Connection

		public bool AlwaysCloseConnection
		{
			get
			{
				return mAlwaysCloseConnection;
			} // get
			set
			{
				mAlwaysCloseConnection = value;
			} // set
		} // AlwaysCloseConnection

		/// <summary>
		/// True only for a created connection in the Open state; a closed or broken connection
		/// counts as not ready, and PrepareConnection will open it again.
		/// </summary>
		protected bool IsConnectionReady
		{
			get
			{
				return (mConnection != null &&
						mConnection.State == ConnectionState.Open);
			} // get
		} // IsConnectionReady

		/// <summary>
		/// Opens the cached connection unless it is already open, creating it first if needed and
		/// applying the current connection string each time. An open failure is translated by the
		/// dialect, logged when AutoPublishError is set, and thrown unless mSuppressException or
		/// SilentError is set. In those two cases the method returns with the connection still
		/// closed.
		/// </summary>
		protected virtual void PrepareConnection()
		{
			if (!IsConnectionReady)
			{
				try
				{
					if (mConnection == null)
					{ mConnection = mDialect.CreateConnection(); }
					// If CreateConnection returned null, nothing is opened.
					if (mConnection != null)
					{
						mConnection.ConnectionString = mConnectionString;
						mConnection.Open();
					}
				} // try
				catch (System.Exception e)
				{
					if (!mSuppressException)
					{
						DataExceptionBase teltaniaException = mDialect.ParseException(e);
						if (DataTierSettings.AutoPublishError)
						{
							Log.Error(teltaniaException);
						}
						if (!DataTierSettings.SilentError)
						{
							throw teltaniaException;
						}
					}
					
				} // catch
			}
		} // PrepareConnection

		/// <summary>
		/// The connection is closed only when AlwaysCloseConnection is set, the connection is open
		/// and no transaction is active, because an open transaction is bound to this connection
		/// until CommitTransaction or CancelTransaction ends it.
		/// </summary>
		protected virtual void CleanupConnection()
		{
			if (mAlwaysCloseConnection && IsConnectionReady && mCurrentTransaction == null)
			{ mConnection.Close(); }
		} // CleanupConnection

		/// <summary>
		/// Closes and discards any open connection and stores parameters as the new connection
		/// string. It then opens a connection and closes it again if AlwaysCloseConnection is set,
		/// so an unusable connection string shows up here, unless errors are suppressed or silent.
		/// </summary>
		public override void Initialize(string parameters)
		{
			// close
			if (IsConnectionReady)
			{
				// Dropping the old object makes PrepareConnection create a new one through the
				// dialect.
				Connection.Close();
				mConnection = null;
			}

			// set
			ConnectionString = parameters;

			// try
			PrepareConnection();
			CleanupConnection();
		} // Initialize

		/// <summary>
		/// Only an open connection is closed and dropped; a connection that was created but is
		/// closed is kept for reuse.
		/// </summary>
		public override void Close()
		{
			if (IsConnectionReady)
			{
				Connection.Close();
				mConnection = null;
			}
		} // Close

		/// <summary>
		/// Read on every Execute* call, so a change applies from the next command on.
		/// </summary>
		public bool ThreadSafe
		{
			get
			{
				return mThreadSafe;
			} // get
			set
			{
				mThreadSafe = value;
			} // set
		} // ThreadSafe

		/// <summary>
		/// Wraps raw SQL text in a dialect command with no parameters and passes it to the command
		/// overload; disposeCommand decides whether that command is disposed after it runs.
		/// </summary>
		protected virtual int ExecuteNonQuery(string sqlCommand, bool disposeCommand)
		{
			IDbCommand command = mDialect.CreateCommand();
			command.CommandText = sqlCommand;
			return ExecuteNonQuery(command, disposeCommand);
		} // ExecuteNonQuery

		/// <summary>
		/// Runs DoExecuteNonQuery directly, or under the shared lock in thread-safe mode. In that
		/// mode an exception from the worker is caught inside the lock and thrown again after the
		/// lock block has ended. Returns the affected-row count, or 0 when a failure was
		/// suppressed.
		/// </summary>
		protected virtual int ExecuteNonQuery(IDbCommand command, bool disposeCommand)
		{
			int rowAffected = 0;
			if (mThreadSafe)
			{
				System.Exception ex = null;
				lock (mSyncRoot)
				{
					// try and execute it,
					// we will handle the exception in the DoExecuteNonQuery
					try
					{
						rowAffected = DoExecuteNonQuery(command, disposeCommand);
					} // try
					catch (System.Exception e)
					{
						ex = e;
					} // catch
				} // syncRoot

				// throw exception - in thread safe mode
				if (ex != null)
				{ throw ex; }
			} // if thread safe
			else
			{
				// try and execute it,
				// we will handle the exception in the DoExecuteNonQuery
				rowAffected = DoExecuteNonQuery(command, disposeCommand);
			}
			return rowAffected;
		} // ExecuteNonQuery

		/// <summary>
		/// Opens the connection if needed, binds the command to it and to any open transaction,
		/// logs the command when LogCommand is set, then executes it. On failure the dialect
		/// translates the exception. It is logged when AutoPublishError is set (as the command with
		/// its parameters if LogCommand is on, otherwise as the error), and it is thrown unless
		/// mSuppressException or SilentError is set. The command is disposed only when
		/// disposeCommand is true, so callers that reuse one command for many rows pass false.
		/// </summary>
		int DoExecuteNonQuery(IDbCommand command, bool disposeCommand)
		{
			// execute the start of it
			int rowAffected = 0;

			// connection
			PrepareConnection();
			// Set on every call, so a command reused across many rows always points at the current
			// connection object.
			command.Connection = mConnection;

			// transaction
			if (mCurrentTransaction != null)
			{ command.Transaction = mCurrentTransaction; }

			// execute 
			if (DataTierSettings.LogCommand)
			{ LogCommand(command); }
			
			try
			{
				rowAffected = command.ExecuteNonQuery();
			} // try
			catch (System.Exception e)
			{
				if (!mSuppressException)
				{
					DataExceptionBase teltaniaException = mDialect.ParseException(e);
					if (DataTierSettings.AutoPublishError)
					{
						if (DataTierSettings.LogCommand)
						{ LogCommand(command); }
						else
						{ Log.Error(teltaniaException); }
					}
					if (!DataTierSettings.SilentError)
					{
						throw teltaniaException;
					}
				}
			} // catch
			finally
			{
				if (command != null)
				{
					if (disposeCommand)
					{ command.Dispose(); }
				}
			}

			// final
			CleanupConnection();
			// 0 when execution failed and the error was suppressed or silent.
			return rowAffected;
		} // ExecuteNonQuery

		/// <summary>
		/// Text overload of ExecuteScalar; it builds an unparameterised command and passes it on,
		/// as the ExecuteNonQuery text overload does.
		/// </summary>
		protected virtual object ExecuteScalar(string sqlCommand, bool disposeCommand)
		{
			IDbCommand command = mDialect.CreateCommand();
			command.CommandText = sqlCommand;
			return ExecuteScalar(command, disposeCommand);
		} // ExecuteScalar

		/// <summary>
		/// Same locking pattern as ExecuteNonQuery. The initial 0 is always replaced by the
		/// worker's result, which is null after a suppressed failure.
		/// </summary>
		protected virtual object ExecuteScalar(IDbCommand command, bool disposeCommand)
		{
			object result = 0;
			if (mThreadSafe)
			{
				System.Exception ex = null;
				lock (mSyncRoot)
				{
					// try and execute it,
					// we will handle the exception in the DoExecuteScalar
					try
					{
						result = DoExecuteScalar(command, disposeCommand);
					} // try
					catch (System.Exception e)
					{
						ex = e;
					} // catch
				} // syncRoot

				// throw exception - in thread safe mode
				if (ex != null)
				{ throw ex; }
			} // if thread safe
			else
			{
				// try and execute it,
				// we will handle the exception in the DoExecuteScalar
				result = DoExecuteScalar(command, disposeCommand);
			}

			// return
			return result;
		} // ExecuteScalar

		/// <summary>
		/// Follows the same steps as DoExecuteNonQuery, but returns the first column of the first
		/// row through ExecuteScalar, or null when the failure was suppressed or silent.
		/// </summary>
		object DoExecuteScalar(IDbCommand command, bool disposeCommand)
		{
			// execute the start of it
			object result = null;

			// connection
			PrepareConnection();
			command.Connection = mConnection;

			// transaction
			if (mCurrentTransaction != null)
			{ command.Transaction = mCurrentTransaction; }

			// execute 
			if (DataTierSettings.LogCommand)
			{ LogCommand(command); }
			
			try
			{
				result = command.ExecuteScalar();
			} // try
			catch (System.Exception e)
			{
				if (!mSuppressException)
				{
					DataExceptionBase teltaniaException = mDialect.ParseException(e);
					if (DataTierSettings.AutoPublishError)
					{
						if (DataTierSettings.LogCommand)
						{ LogCommand(command); }
						else
						{ Log.Error(teltaniaException); }
					}
					if (!DataTierSettings.SilentError)
					{
						throw teltaniaException;
					}
				}
			} // catch
			finally
			{
				if (command != null)
				{
					if (disposeCommand)
					{ command.Dispose(); }
				}
			}

			// final
			CleanupConnection();
			return result;
		} // ExecuteScalar

		/// <summary>
		/// Text overload; the SQL must list columns in the same order as attributes, because rows
		/// are mapped back by position.
		/// </summary>
		protected IList ExecuteReaderOneEntity(ObjectMap entity,
			AttributeMap[] attributes, string sqlCommand, bool disposeCommand)
		{
			IDbCommand command = mDialect.CreateCommand();
			command.CommandText = sqlCommand;
			return ExecuteReaderOneEntity(entity, attributes, command, disposeCommand);
		} // ExecuteReaderOneEntity

		/// <summary>
		/// Same locking pattern as the other wrappers, around DoExecuteReaderOneEntity.
		/// </summary>
		protected IList ExecuteReaderOneEntity(ObjectMap entity,
			AttributeMap[] attributes, IDbCommand command, bool disposeCommand)
		{
			IList items = null;
			if (mThreadSafe)
			{
				System.Exception ex = null;
				lock (mSyncRoot)
				{
					// try and execute it,
					// we will handle the exception in the
					// DoExecuteReaderOneEntity
					try
					{
						items = DoExecuteReaderOneEntity(entity, attributes, command, disposeCommand);
					} // try
					catch (System.Exception e)
					{
						ex = e;
					} // catch
				} // syncRoot

				// throw exception - in thread safe mode
				if (ex != null)
				{ throw ex; }
			} // if thread safe
			else
			{
				// try and execute it,
				// we will handle the exception in the DoExecuteReaderOneEntity
				items = DoExecuteReaderOneEntity(entity, attributes, command, disposeCommand);
			}

			// return
			return items;
		} // ExecuteReaderOneEntity

		/// <summary>
		/// Turns each row into a new instance of entity.ObjectEntity, created with its
		/// parameterless constructor, copying reader column i into attributes[i]. Null and DBNull
		/// columns are skipped, so those members keep their constructor defaults. Reader close, the
		/// optional dispose and CleanupConnection all run in finally, whether or not execution
		/// failed. A suppressed failure returns the rows read before the error.
		/// </summary>
		IList DoExecuteReaderOneEntity(ObjectMap entity, AttributeMap[] attributes,
			IDbCommand command, bool disposeCommand)
		{
			// init
			IList items = null;
			// The list is created and typed before execution, so a query with no rows, or one that
			// fails silently, still returns a list rather than null.
			ArrayList typedItems = new ArrayList();
			typedItems.ItemType = entity.ObjectEntity;
			items = typedItems;

			// connection
			PrepareConnection();
			command.Connection = Connection;
			IDataReader reader = null;

			// transaction
			if (mCurrentTransaction != null)
			{ command.Transaction = mCurrentTransaction; }

			// execute 
			if (DataTierSettings.LogCommand)
			{ LogCommand(command); }
			
			try
			{
				reader = command.ExecuteReader();
				if (reader != null)
				{
					while (reader.Read())
					{
						// 1. create new instance
						object item = Activator.CreateInstance(entity.ObjectEntity);
						// 2. fill in the attributes
						for (int i = 0; i < attributes.Length; i++)
						{
							// Column position i pairs with attributes[i], so the reader must
							// return at least attributes.Length columns in that order.
							object val = reader.GetValue(i);
							if (val != null && val != DBNull.Value)
							{
								mMapper.SetObjectAttributeValue(item, attributes[i], val);
							}
						}
						// 3. add it to the list
						items.Add(item);
					}
				}
			} // try
			catch (System.Exception e)
			{
				if (!mSuppressException)
				{
					DataExceptionBase teltaniaException = mDialect.ParseException(e);
					if (DataTierSettings.AutoPublishError)
					{
						if (DataTierSettings.LogCommand)
						{ LogCommand(command); }
						else
						{ Log.Error(teltaniaException); }
					}
					if (!DataTierSettings.SilentError)
					{
						throw teltaniaException;
					}
				}
			} // catch
			finally
			{
				if (reader != null)
				{ reader.Close(); }
				if (command != null)
				{
					if (disposeCommand)
					{ command.Dispose(); }
				}
				CleanupConnection();
			}

			return items;
		} // DoExecuteReaderOneEntity
	#endregion

	#region sql building methods

		/// <summary>
		/// Static, so this one lock serializes thread-safe commands across every instance and
		/// subclass.
		/// </summary>
		protected static volatile object mSyncRoot = new object();
		/// <summary>
		/// When true, translated database errors and missing-value query errors are neither logged
		/// nor thrown; CreateStructure sets it around statements whose failure is expected.
		/// </summary>
		protected bool mSuppressException;

		protected virtual void BuildColumnNames(AttributeMap[] attributes,
			StringBuilder buffer, string prefix)
		{
			BuildColumnNames(attributes, buffer, prefix, true);
		}

		protected virtual void BuildColumnNames(AttributeMap[] attributes,
			StringBuilder buffer, string prefix, bool includeAutoGenerated)
		{
			if (includeAutoGenerated)
			{
				for (int i = 0; i < attributes.Length; i++)
				{
					if (i > 0)
					{ buffer.Append(sql.ItemSeparator); }
					buffer.Append(prefix + sql.ItemStart + attributes[i].DataAttribute + sql.ItemEnd);
				}
			}
			else
			{
				int counter = 0;
				for (int i = 0; i < attributes.Length; i++)
				{
					AttributeMap attrib = attributes[i];
					if (!attrib.IsAutoGenerated)
					{
						if (counter > 0)
						{ buffer.Append(sql.ItemSeparator); }
						buffer.Append(prefix + sql.ItemStart + attrib.DataAttribute + sql.ItemEnd);
						counter++;
					}
				} // for
			}
		} // BuildColumnNames

		/// <summary>
		/// Writes CREATE TABLE column definitions: the quoted name, then the explicit
		/// DataAttributeType if specified or the dialect's type name otherwise, then (Size) when
		/// Size is positive, then the dialect's required and identity suffixes. Example: a required
		/// column Name with Size 50 gives quoted Name, a space, its type, GroupStart 50 GroupEnd,
		/// then sql.Required.
		/// </summary>
		protected virtual void BuildColumnNamesWithTypes(AttributeMap[] attributes,
			StringBuilder buffer, string prefix)
		{
			AttributeMap attrib = null;
			for (int i = 0; i < attributes.Length; i++)
			{
				attrib = attributes[i];

				// column
				if (i > 0)
				{ buffer.Append(sql.ItemSeparator); }
				buffer.Append(prefix + sql.ItemStart + attributes[i].DataAttribute +
					sql.ItemEnd + " ");

				// type
				if (attrib.DataAttributeTypeSpecified)
				{ buffer.Append(attrib.DataAttributeType.ToString()); }
				else
				{ buffer.Append(mDialect.GetDataAttributeAsString(attrib)); }

				// size
				if (attrib.Size > 0)
				{ buffer.Append(sql.GroupStart + attrib.Size.ToString() + sql.GroupEnd); }

				// required
				if (attrib.IsRequired)
				{ buffer.Append(sql.Required); }

				// auto generated
				if (attrib.IsAutoGenerated)
				{ buffer.Append(sql.Identity); }
			} //for
		} // BuildColumnNamesWithTypes

		/// <summary>
		/// Appends the dialect's condition keyword followed by the parsed tree; each value in the
		/// tree is pushed onto valueStack in the same order as its numbered placeholder.
		/// </summary>
		protected virtual void BuildCondition(Condition con, StringBuilder buffer, ArrayList valueStack)
		{
			buffer.Append(sql.Condition + this.ParseCondition(con, valueStack));
		} // BuildCondition

		/// <summary>
		/// Turns a condition tree into SQL text by recursion. A Not condition prefixes its inner
		/// text. A nested condition parses left, then right, and wraps the pair in group markers
		/// joined by And or Or. A leaf writes its field unquoted, then the operator, then the
		/// placeholder ParameterStart + con + N, where N is the valueStack count before its value
		/// is pushed. Example: (A = 1 And B &gt; 2) on an empty stack yields placeholders con0 and
		/// con1 and leaves the stack as [1, 2].
		/// </summary>
		protected string ParseCondition(Condition con, ArrayList valueStack)
		{
			string condition = "";
			string param = sql.ParameterStart + "con";
			if (con is NotCondition)
			{
				NotCondition cond = (NotCondition)con;
				condition = sql.Not + ParseCondition(cond.Inner, valueStack);
			}
			else if (con is NestedCondition)
			{
				// Any condition that is neither Not nor Nested is cast to SingleCondition below,
				// so a different Condition subtype throws InvalidCastException.
				NestedCondition cond = (NestedCondition)con;
				// Left is parsed first, so its placeholders get the lower numbers and its values
				// sit earlier on the stack.
				string left = ParseCondition(cond.Left, valueStack);
				string right = ParseCondition(cond.Right, valueStack);
				if (cond.Combination == CombinationType.And)
				{ condition = sql.GroupStart + left + sql.And + right + sql.GroupEnd; }
				else if (cond.Combination == CombinationType.Or)
				{ condition = sql.GroupStart + left + sql.Or + right + sql.GroupEnd; }
			}
			else
			{
				// SingleCondition
				SingleCondition cond = (SingleCondition)con;
				// The placeholder number is read here, before the value is pushed below, so the
				// first leaf of a statement gets con0.
				switch (cond.Operation)
				{
					case ComparisionType.Equal:
						condition = cond.Field + sql.Equal + param + valueStack.Count.ToString();
						break;

					case ComparisionType.NotEqual:
						condition = cond.Field + sql.NotEqual
							+ param + valueStack.Count.ToString();
						break;

					case ComparisionType.Less:
						condition = cond.Field + sql.Less
							+ param + valueStack.Count.ToString();
						break;

					case ComparisionType.LessOrEqual:
						condition = cond.Field + sql.LessOrEqual
							+ param + valueStack.Count.ToString();
						break;

					case ComparisionType.Greater:
						condition = cond.Field + sql.Greater
							+ param + valueStack.Count.ToString();
						break;

					case ComparisionType.GreaterOrEqual:
						condition = cond.Field + sql.GreaterOrEqual
							+ param + valueStack.Count.ToString();
						break;
				} // switch

				// add it to the stack
				valueStack.Add(cond.Value);
			} // else if

			// send it back
			return condition;
		} // ParseCondition

		/// <summary>
		/// Builds CREATE TABLE for the mapped type: every mapped attribute as a column definition,
		/// then a primary-key group listing the identifier columns when there are any, then the
		/// closing group and the command terminator. A type without identifiers gets a table with
		/// no primary key clause.
		/// </summary>
		protected virtual void BuildCreateTable(ObjectMap entity, StringBuilder buffer)
		{
			buffer.Append(sql.CreateTable + sql.ItemStart + entity.DataEntity + sql.ItemEnd +
				" " + sql.GroupStart);

			// 1. the table columns
			this.BuildColumnNamesWithTypes(mMapper
				.GetAttributes(entity.ObjectEntity), buffer, "");

			// 2. the primary key if any
			AttributeMap[] indentifiers = mMapper.GetIdentifiers(entity.ObjectEntity);
			if (indentifiers.Length > 0)
			{
				buffer.Append(sql.ItemSeparator + sql.PrimaryKey + sql.GroupStart);
				for (int i = 0; i < indentifiers.Length; i++)
				{
					if (i > 0)
					{ buffer.Append(sql.ItemSeparator); }
					buffer.Append(sql.ItemStart + indentifiers[i].DataAttribute + sql.ItemEnd);
				} //for

				// close the primary key part
				buffer.Append(sql.GroupEnd);
			} // if

			// end of the string
			buffer.Append(sql.GroupEnd + sql.CommandEnd);
		} // BuildCreateTable

		/// <summary>
		/// Builds the dialect's drop-table statement for the entity's table.
		/// </summary>
		protected virtual void BuildDeleteTable(ObjectMap entity, StringBuilder buffer)
		{
			buffer.Append(sql.DeleteTable + sql.ItemStart + entity.DataEntity + sql.ItemEnd +
				sql.CommandEnd);
		} // BuildDeleteTable

		protected virtual void BuildInsertRecordClause(ObjectMap entity,
			AttributeMap[] attributes, StringBuilder buffer)
		{
			// init
			buffer.Append(sql.InsertRecord + sql.ItemStart + entity.DataEntity + sql.ItemEnd
				+ sql.GroupStart);

			// columns
			this.BuildColumnNames(attributes, buffer, "", false);

			// end
			buffer.Append(sql.GroupEnd + sql.Values + sql.GroupStart);

			// parameters
			int counter = 0;
			for (int i = 0; i < attributes.Length; i++)
			{
				AttributeMap attrib = attributes[i];
				if (!attrib.IsAutoGenerated)
				{
					if (counter > 0)
					{ buffer.Append(sql.ItemSeparator); }
					buffer.Append(sql.ParameterStart + attrib.DataAttribute);
					counter++;
				}
			} // for

			// final
			buffer.Append(sql.GroupEnd + sql.CommandEnd);
		} // BuildInsertRecordClause

		/// <summary>
		/// Builds UPDATE table SET column = placeholder for every non-identifier attribute, then a
		/// WHERE clause matching each conditionFields column to a placeholder named after it,
		/// joined by And. Callers pass the type's identifiers here, and only after checking there
		/// is at least one.
		/// </summary>
		protected virtual void BuildUpdateRecordClause(ObjectMap entity,
			AttributeMap[] attributes,
			AttributeMap[] conditionFields, StringBuilder buffer)
		{
			// init
			buffer.Append(sql.UpdateRecord + sql.ItemStart + entity.DataEntity + sql.ItemEnd
				+ sql.SetValue);

			// parameters
			bool isFirst = true;
			for (int i = 0; i < attributes.Length; i++)
			{
				if (!attributes[i].IsIdentifier)
				{
					if (isFirst)
					{ isFirst = false; }
					else
					{ buffer.Append(sql.ItemSeparator); }
					buffer.Append(sql.ItemStart + attributes[i].DataAttribute + sql.ItemEnd +
						sql.Equal + sql.ParameterStart + attributes[i].DataAttribute);
				}
			} // for

			// the condition
			buffer.Append(sql.Condition);
			for (int i = 0; i < conditionFields.Length; i++)
			{
				if (i > 0)
				{ buffer.Append(sql.And); }
				buffer.Append(sql.ItemStart + conditionFields[i].DataAttribute
					+ sql.ItemEnd + sql.Equal + sql.ParameterStart + conditionFields[i].DataAttribute);
			} // for

			// end string
			buffer.Append(sql.CommandEnd);
		} // BuildUpdateRecordClause

		/// <summary>
		/// Writes the same SET part, but the WHERE comes from a condition tree whose values go onto
		/// valueStack as con0, con1 and so on. A null condition gives an UPDATE with no WHERE,
		/// which changes every row of the table.
		/// </summary>
		protected virtual void BuildUpdateRecordClause(ObjectMap entity, AttributeMap[] attributes,
			Condition condition, StringBuilder buffer, ArrayList valueStack)
		{
			// init
			buffer.Append(sql.UpdateRecord + sql.ItemStart + entity.DataEntity + sql.ItemEnd
				+ sql.SetValue);

			// parameters
			bool isFirst = true;
			for (int i = 0; i < attributes.Length; i++)
			{
				if (!attributes[i].IsIdentifier)
				{
					if (isFirst)
					{ isFirst = false; }
					else
					{ buffer.Append(sql.ItemSeparator); }
					buffer.Append(sql.ItemStart + attributes[i].DataAttribute + sql.ItemEnd +
						sql.Equal + sql.ParameterStart + attributes[i].DataAttribute);
				}
			} // for

			// the condition
			if (condition != null)
			{ this.BuildCondition(condition, buffer, valueStack); }

			// end string
			buffer.Append(sql.CommandEnd);
		} // BuildUpdateRecordClause

		/// <summary>
		/// Builds DELETE from the entity's table with a WHERE clause matching each conditionFields
		/// column to its own named placeholder, joined by And.
		/// </summary>
		protected virtual void BuildDeleteRecordClause(ObjectMap entity,
			AttributeMap[] conditionFields, StringBuilder buffer)
		{
			// init
			buffer.Append(sql.DeleteRecord + sql.ItemStart + entity.DataEntity + sql.ItemEnd
				+ sql.Condition);

			// the condition	
			for (int i = 0; i < conditionFields.Length; i++)
			{
				if (i > 0)
				{ buffer.Append(sql.And); }
				buffer.Append(sql.ItemStart + conditionFields[i].DataAttribute
					+ sql.ItemEnd + sql.Equal + sql.ParameterStart +
					conditionFields[i].DataAttribute);
			} // for

			// end string
			buffer.Append(sql.CommandEnd);
		} // BuildDeleteRecordClause

		/// <summary>
		/// A null condition gives a DELETE with no WHERE, which removes every row of the table.
		/// </summary>
		protected virtual void BuildDeleteRecordClause(ObjectMap entity,
			Condition condition, StringBuilder buffer, ArrayList valueStack)
		{
			// init
			buffer.Append(sql.DeleteRecord + sql.ItemStart + entity.DataEntity + sql.ItemEnd);

			// the condition	
			if (condition != null)
			{ this.BuildCondition(condition, buffer, valueStack); }

			// end string
			buffer.Append(sql.CommandEnd);
		} // BuildDeleteRecordClause

		/// <summary>
		/// Builds SELECT, then DISTINCT if requested, then the columns, FROM the table, an optional
		/// WHERE and an optional ORDER BY. The column list follows the attributes array in order,
		/// which DoExecuteReaderOneEntity relies on when it reads columns by position. ORDER BY
		/// writes each field name unquoted and adds the descending marker for any direction other
		/// than Ascending. No command terminator is appended.
		/// </summary>
		protected virtual void BuildSelectOneEntityClause(ObjectMap entity,
			AttributeMap[] attributes, Condition criteria, StringBuilder buffer,
			ArrayList valueStack, SelectQuery query)
		{
			// init
			buffer.Append(sql.SelectRecord);

			// distinct ?
			if (query != null && query.HasDistinct)
			{ buffer.Append(sql.Distinct); }

			// columns
			this.BuildColumnNames(attributes, buffer, "");

			// from ...
			buffer.Append(sql.FromTable + sql.ItemStart + entity.DataEntity + sql.ItemEnd);

			// condition
			if (criteria != null)
			{ this.BuildCondition(criteria, buffer, valueStack); }

			// order by
			if (query != null && query.OrderByClause != null &&
				query.OrderByClause.Count > 0)
			{
				buffer.Append(sql.OrderBy);
				for (int i = 0; i < query.OrderByClause.Count; i++)
				{
					if (i > 0)
					{ buffer.Append(sql.ItemSeparator); }
					if (query.OrderByClause[i].Direction == Application.Sort.SortDirection.Ascending)
					{ buffer.Append(query.OrderByClause[i].FieldName); }
					else
					{ buffer.Append(query.OrderByClause[i].FieldName + sql.Descending); }
				} // for
			} // if
		} // BuildSelectOneEntityClause
	#endregion

	#region abstract database implementation

		/// <summary>
		/// Drops and recreates the table of one mapped type; with keepOldData it only attempts the
		/// create. Each statement runs on its own command, which is disposed afterwards.
		/// </summary>
		public override void CreateStructure(Type objectType, bool keepOldData)
		{
			StringBuilder buffer = new StringBuilder();
			ObjectMap entity = Mapper.GetEntity(objectType);

			// 1. delete table, unless the old data is kept
			// Dropping a missing table fails on a fresh database, so errors are suppressed for
			// this step only. The flag is an instance field, so other callers on the same instance
			// would also be silenced meanwhile.
			if (!keepOldData)
			{
				BuildDeleteTable(entity, buffer);
				mSuppressException = true;
				this.ExecuteNonQuery(buffer.ToString(), true);
				mSuppressException = false;
			}

			// 2. create table; a kept table may already exist, which is not an error
			buffer = new StringBuilder();
			this.BuildCreateTable(entity, buffer);
			// After a drop, keepOldData is false here, so a failed create is reported normally.
			mSuppressException = keepOldData;
			this.ExecuteNonQuery(buffer.ToString(), true);
			mSuppressException = false;
		} // CreateStructure

		/// <summary>
		/// Calls the single-type overload for each registered type in RegisteredTypes order; an
		/// exception thrown for one type leaves the remaining types untouched.
		/// </summary>
		public override void CreateStructure(bool keepOldData)
		{
			Type[] registeredTypes = this.RegisteredTypes;
			foreach (Type objectType in registeredTypes)
			{ this.CreateStructure(objectType, keepOldData); }
		} // CreateStructure

		public override void InsertObjects(params object[] values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] attribs = null;
			ObjectMap entity = null;
			bool hasAuto = false;

			// all the values
			for (int i = 0; i < values.Length; i++)
			{
				val = values[i];
				// The runtime type, not the declared type, decides whether the prepared command
				// can be reused.
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					hasAuto = false;
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					attribs = mMapper.GetAttributes(tmpType);

					// command
					StringBuilder buffer = new StringBuilder();
					BuildInsertRecordClause(entity, attribs, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters, we will update the attribute value
					// on every iteration
					for (int j = 0; j < attribs.Length; j++)
					{
						AttributeMap attrib = attribs[j];
						if (!attrib.IsAutoGenerated)
						{
							IDataParameter param = mDialect.CreateParameter(
								attrib.DataAttribute, attrib.ObjectAttributeType);
							command.Parameters.Add(param);
						}
						else
						{
							// mark as having auto generated values
							hasAuto = true;
						}
					}
				} // if [type change]

				// update the values
				int columns = 0;
				// Parameters were added in this same filtered order, so the running position
				// counter finds each value's parameter.
				for (int j = 0; j < attribs.Length; j++)
				{
					AttributeMap attrib = attribs[j];
					if (!attrib.IsAutoGenerated)
					{
						IDataParameter param = (IDataParameter)command.Parameters[columns];
						object attributeValue = mMapper.GetObjectAttributeValue(val,
							attrib.ObjectAttribute);
						param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
						columns++;
					}
				} // for

				// insert it
				this.OnInsertObject(val, command, entity, attribs, hasAuto);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // InsertObjects

		/// <summary>
		/// Same steps as the params overload, over an IList.
		/// </summary>
		public override void InsertObjects(IList values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] attribs = null;
			ObjectMap entity = null;
			bool hasAuto = false;

			// all the values
			for (int i = 0; i < values.Count; i++)
			{
				val = values[i];
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					hasAuto = false;
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					attribs = mMapper.GetAttributes(tmpType);

					// command
					StringBuilder buffer = new StringBuilder();
					BuildInsertRecordClause(entity, attribs, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters, we will update the attribute value
					// on every iteration
					for (int j = 0; j < attribs.Length; j++)
					{
						AttributeMap attrib = attribs[j];
						if (!attrib.IsAutoGenerated)
						{
							IDataParameter param = mDialect.CreateParameter(
								attrib.DataAttribute, attrib.ObjectAttributeType);
							command.Parameters.Add(param);
						}
						else
						{
							// mark as having auto generated values
							hasAuto = true;
						}
					}
				} // if [type change]

				// update the values
				int columns = 0;
				for (int j = 0; j < attribs.Length; j++)
				{
					AttributeMap attrib = attribs[j];
					if (!attrib.IsAutoGenerated)
					{
						IDataParameter param = (IDataParameter)command.Parameters[columns];
						object attributeValue = mMapper.GetObjectAttributeValue(val,
							attrib.ObjectAttribute);
						// A null attribute is sent as DBNull, because ADO.NET parameters do not
						// send a plain null as SQL NULL.
						param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
						columns++;
					}
				} // for

				// insert it
				this.OnInsertObject(val, command, entity, attribs, hasAuto);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // InsertObjects

		/// <summary>
		/// The default runs the shared command without disposing it, because the caller keeps
		/// reusing it for later values of the same type; the remaining arguments are not used here.
		/// </summary>
		protected virtual void OnInsertObject(object value, IDbCommand command,
			ObjectMap entity, AttributeMap[] attributes, bool hasAuto)
		{
			this.ExecuteNonQuery(command, false);
		} // OnInsert

		public override IList SelectObjects(Type objectType, Condition condition)
		{
			IList items = null;
			ArrayList valueStack = new ArrayList();
			StringBuilder buffer = new StringBuilder();

			// generate the statement
			ObjectMap entity = mMapper.GetEntity(objectType);
			AttributeMap[] attributes = mMapper.GetAttributes(objectType);
			// Passing no query means no DISTINCT and no ORDER BY.
			this.BuildSelectOneEntityClause(entity, attributes, condition, buffer, valueStack, null);

			// the command object
			IDbCommand command = mDialect.CreateCommand();
			// command text
			command.CommandText = buffer.ToString();
			if (condition != null)
			{
				// complete the parameters
				for (int i = 0; i < valueStack.Count; i++)
				{
					IDataParameter param = mDialect.CreateParameter("@con" + i.ToString(), valueStack[i].GetType());
					param.Value = valueStack[i];
					command.Parameters.Add(param);
				}
			} // if

			// execute
			items = this.ExecuteReaderOneEntity(entity, attributes, command, true);

			// send it back
			return items;
		} // SelectObjects

		/// <summary>
		/// Updates each value by its identifier columns, reusing one command for each run of
		/// same-typed values. Parameters are laid out as all non-identifier attributes in attribute
		/// order, then the identifier columns, matching the order in which BuildUpdateRecordClause
		/// writes placeholders; values are assigned by that position. For a type with no
		/// identifiers, NoIdentifierException.Publish is called, and if it returns, the break ends
		/// the loop for all remaining values.
		/// </summary>
		public override void UpdateObjects(params object[] values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] attribs = null;
			AttributeMap[] conditionFields = null;
			ObjectMap entity = null;

			// all the values
			for (int i = 0; i < values.Length; i++)
			{
				val = values[i];
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					attribs = mMapper.GetAttributes(tmpType);
					conditionFields = mMapper.GetIdentifiers(tmpType);
					if (conditionFields.Length <= 0)
					{
						// check the attribute
						NoIdentifierException.Publish(tmpType);
						break;
					}

					// command
					StringBuilder buffer = new StringBuilder();
					BuildUpdateRecordClause(entity, attribs, conditionFields, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters,
					// first the set
					for (int j = 0; j < attribs.Length; j++)
					{
						if (!attribs[j].IsIdentifier)
						{
							IDataParameter param = mDialect.CreateParameter(
								attribs[j].DataAttribute, attribs[j].ObjectAttributeType);
							command.Parameters.Add(param);
						}
					} // for j
					// second the condition parameter
					for (int j = 0; j < conditionFields.Length; j++)
					{
						IDataParameter param = mDialect.CreateParameter(
							conditionFields[j].DataAttribute, conditionFields[j].ObjectAttributeType);
						command.Parameters.Add(param);
					} // for j
				} // if [type change]

				// update the values
				int columns = 0;
				// The columns counter carries on across both loops, so the identifier parameters
				// start right after the SET parameters.
				for (int j = 0; j < attribs.Length; j++)
				{
					if (!attribs[j].IsIdentifier)
					{
						IDataParameter param = (IDataParameter)command.Parameters[columns];
						object attributeValue = mMapper.GetObjectAttributeValue(val,
							attribs[j].ObjectAttribute);
						param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
						columns++;
					}
				} //for
				for (int j = 0; j < conditionFields.Length; j++)
				{
					IDataParameter param = (IDataParameter)command.Parameters[columns];
					object attributeValue = mMapper.GetObjectAttributeValue(val,
						conditionFields[j].ObjectAttribute);
					param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
					columns++;
				}

				// now update it
				this.ExecuteNonQuery(command, false);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // UpdateObjects

		/// <summary>
		/// Same steps as the params overload, over an IList.
		/// </summary>
		public override void UpdateObjects(IList values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] attribs = null;
			AttributeMap[] conditionFields = null;
			ObjectMap entity = null;

			// all the values
			for (int i = 0; i < values.Count; i++)
			{
				val = values[i];
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					attribs = mMapper.GetAttributes(tmpType);
					conditionFields = mMapper.GetIdentifiers(tmpType);
					if (conditionFields.Length <= 0)
					{
						// check the attribute
						NoIdentifierException.Publish(tmpType);
						break;
					}

					// command
					StringBuilder buffer = new StringBuilder();
					BuildUpdateRecordClause(entity, attribs, conditionFields, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters,
					// first the set
					for (int j = 0; j < attribs.Length; j++)
					{
						if (!attribs[j].IsIdentifier)
						{
							IDataParameter param = mDialect.CreateParameter(
								attribs[j].DataAttribute, attribs[j].ObjectAttributeType);
							command.Parameters.Add(param);
						}
					} // for j
					// second the condition parameter
					for (int j = 0; j < conditionFields.Length; j++)
					{
						IDataParameter param = mDialect.CreateParameter(
							conditionFields[j].DataAttribute, conditionFields[j].ObjectAttributeType);
						command.Parameters.Add(param);
					} // for j
				} // if [type change]

				// update the values
				int columns = 0;
				for (int j = 0; j < attribs.Length; j++)
				{
					if (!attribs[j].IsIdentifier)
					{
						IDataParameter param = (IDataParameter)command.Parameters[columns];
						object attributeValue = mMapper.GetObjectAttributeValue(val,
							attribs[j].ObjectAttribute);
						param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
						columns++;
					}
				} //for
				for (int j = 0; j < conditionFields.Length; j++)
				{
					IDataParameter param = (IDataParameter)command.Parameters[columns];
					object attributeValue = mMapper.GetObjectAttributeValue(val,
						conditionFields[j].ObjectAttribute);
					param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
					columns++;
				}

				// now update it
				this.ExecuteNonQuery(command, false);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // UpdateObjects

		/// <summary>
		/// Deletes each value by its identifier columns, reusing the command for each run of
		/// same-typed values, as InsertObjects does; a type without identifiers ends the loop.
		/// </summary>
		public override void DeleteObjects(params object[] values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] conditionFields = null;
			ObjectMap entity = null;

			// all the values
			for (int i = 0; i < values.Length; i++)
			{
				val = values[i];
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					conditionFields = mMapper.GetIdentifiers(tmpType);
					if (conditionFields.Length <= 0)
					{
						// check the attribute
						NoIdentifierException.Publish(tmpType);
						break;
					}

					// command
					StringBuilder buffer = new StringBuilder();
					BuildDeleteRecordClause(entity, conditionFields, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters,
					// the condition
					for (int j = 0; j < conditionFields.Length; j++)
					{
						IDataParameter param = mDialect.CreateParameter(
							conditionFields[j].DataAttribute, conditionFields[j].ObjectAttributeType);
						command.Parameters.Add(param);
					} // for
				} // if [type change]

				// delete the values
				for (int j = 0; j < conditionFields.Length; j++)
				{
					// The command holds only identifier parameters, so index j addresses them
					// directly.
					IDataParameter param = (IDataParameter)command.Parameters[j];
					param.Value = mMapper.GetObjectAttributeValue(val,
						conditionFields[j].ObjectAttribute);
				} // for

				// now delete it
				this.ExecuteNonQuery(command, false);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // DeleteObjects

		/// <summary>
		/// Same steps as the params overload, over an IList.
		/// </summary>
		public override void DeleteObjects(IList values)
		{
			// init
			Type tmpType = null;
			Type prevType = null;
			object val = null;
			IDbCommand command = null;
			AttributeMap[] conditionFields = null;
			ObjectMap entity = null;

			// all the values
			for (int i = 0; i < values.Count; i++)
			{
				val = values[i];
				tmpType = val.GetType();
				// get the command if required
				if (tmpType != prevType)
				{
					prevType = tmpType;
					entity = mMapper.GetEntity(tmpType);
					conditionFields = mMapper.GetIdentifiers(tmpType);
					if (conditionFields.Length <= 0)
					{
						// check the attribute
						NoIdentifierException.Publish(tmpType);
						break;
					}

					// command
					StringBuilder buffer = new StringBuilder();
					BuildDeleteRecordClause(entity, conditionFields, buffer);
					if (command != null)
					{ command.Dispose(); }
					command = mDialect.CreateCommand();
					command.CommandText = buffer.ToString();

					// parameters,
					// the condition
					for (int j = 0; j < conditionFields.Length; j++)
					{
						IDataParameter param = mDialect.CreateParameter(
							conditionFields[j].DataAttribute, conditionFields[j].ObjectAttributeType);
						command.Parameters.Add(param);
					} // for
				} // if [type change]

				// delete the values
				for (int j = 0; j < conditionFields.Length; j++)
				{
					IDataParameter param = (IDataParameter)command.Parameters[j];
					param.Value = mMapper.GetObjectAttributeValue(val,
						conditionFields[j].ObjectAttribute);
				} // for

				// now delete it
				this.ExecuteNonQuery(command, false);
			} // for

			// final
			if (command != null)
			{ command.Dispose(); }
		} // DeleteObjects
	#endregion

	#region transactional method optional implementation

		/// <summary>
		/// The single open transaction of this instance; every Do* worker enlists its command in
		/// it, and CleanupConnection keeps the connection open while it is set.
		/// </summary>
		protected IDbTransaction mCurrentTransaction;
		/// <summary>
		/// Token of the caller that began the open transaction; only that token can commit or
		/// cancel it.
		/// </summary>
		protected object mCurrentTransactionContext;

		/// <summary>
		/// Every call returns a new token, but a transaction is begun, and the token stored, only
		/// when none is open. A nested caller therefore gets a token that matches nothing: its
		/// commit or cancel only runs CleanupConnection, and only the outer token ends the
		/// transaction.
		/// </summary>
		public override object BeginTransaction()
		{
			// A boxed Guid. Tokens are compared with == on object, which is reference equality, so
			// only this same boxed instance matches.
			object context = Guid.NewGuid();
			if (mCurrentTransaction == null)
			{
				// prepare connection first
				this.PrepareConnection();
				// begin
				mCurrentTransaction = Connection.BeginTransaction();
				mCurrentTransactionContext = context;
			} // if
			return context;
		} // BeginTransaction

		/// <summary>
		/// Commits and clears the transaction only for the owning token. CleanupConnection runs in
		/// every case, and it closes the connection only when AlwaysCloseConnection is set and no
		/// transaction remains.
		/// </summary>
		public override void CommitTransaction(object transactionContext)
		{
			if (mCurrentTransactionContext == transactionContext)
			{
				if (mCurrentTransaction != null)
				{ mCurrentTransaction.Commit(); }
				mCurrentTransaction = null;
				mCurrentTransactionContext = null;
			} // if
			this.CleanupConnection();
		} // TransactionCommit

		/// <summary>
		/// Rolls back and clears the transaction only for the owning token, then runs
		/// CleanupConnection as CommitTransaction does.
		/// </summary>
		public override void CancelTransaction(object transactionContext)
		{
			if (mCurrentTransactionContext == transactionContext)
			{
				if (mCurrentTransaction != null)
				{ mCurrentTransaction.Rollback(); }
				mCurrentTransaction = null;
				mCurrentTransactionContext = null;
			}
			this.CleanupConnection();
		} // CancelTransaction
	#endregion

	#region iql implementation

		/// <summary>
		/// Dispatches on the query's runtime type. Insert, update and delete return null, select
		/// and transaction queries return what their handlers produce, and a query of any other
		/// type does nothing and returns null.
		/// </summary>
		public override ExecuteResult Execute(QueryBase command)
		{
			ExecuteResult ret = null;
			if (command is InsertQuery)
			{ this.Execute((InsertQuery)command); }
			else if (command is UpdateQuery)
			{ this.Execute((UpdateQuery)command); }
			else if (command is DeleteQuery)
			{ this.Execute((DeleteQuery)command); }
			else if (command is SelectQuery)
			{ ret = this.Execute((SelectQuery)command); }
			else if (command is TransactionQuery)
			{ ret = this.Execute((TransactionQuery)command); }
			return ret;
		} // Execute

		/// <summary>
		/// InsertClause must be an IList of objects. A missing clause calls
		/// NoValueInQueryException.Publish unless errors are suppressed, and nothing is inserted.
		/// </summary>
		protected virtual void Execute(InsertQuery command)
		{
			// check
			object oVal = command.InsertClause;
			if (command.InsertClause == null)
			{
				if (!mSuppressException)
				{ NoValueInQueryException.Publish(); }
			}
			else
			{ this.InsertObjects((IList)oVal); }
		} // Execute

		/// <summary>
		/// With neither a field list nor a where clause, this is a plain UpdateObjects by
		/// identifiers. Otherwise FieldClause, when given, restricts the SET list to the named
		/// fields, and the WHERE uses either the type's identifiers or the query's condition tree.
		/// In the condition-tree form the WHERE values come from the query and are the same for
		/// every object, while the SET values are read from each object.
		/// </summary>
		protected virtual void Execute(UpdateQuery command)
		{
			// check
			if (command.UpdateClause == null &&
				!mSuppressException)
			{
				NoValueInQueryException.Publish();
			} // if
			IList oVal = (IList)command.UpdateClause;

			// update directly ?
			if (command.FieldClause == null &&
				command.WhereClause == null)
			{
				// defaulting back to updateObjects
				this.UpdateObjects(oVal);
			} // if
			else
			{
				// init
				Type tmpType = null;
				Type prevType = null;
				object val = null;
				IDbCommand command_obj = null;
				AttributeMap[] attribs = null;
				AttributeMap[] conditionFields = null;
				ObjectMap entity = null;
				StringBuilder buffer = new StringBuilder();
				ArrayList valueStack = new ArrayList();

				// all the values
				for (int i = 0; i < oVal.Count; i++)
				{
					val = oVal[i];
					tmpType = val.GetType();
					// get the command if required
					if (tmpType != prevType)
					{
						prevType = tmpType;
						entity = mMapper.GetEntity(tmpType);
						if (command.FieldClause == null)
						{
							// all the attributes
							attribs = mMapper.GetAttributes(tmpType);
						} // if
						else
						{
							// specified attributes
							ArrayList attributes = new ArrayList();
							for (int j = 0; j < command.FieldClause.Count; j++)
							{
								// Fields are looked up by their ToString text. An unknown name is
								// left out of the SET list and calls
								// NoValueInQueryException.Publish unless errors are suppressed.
								AttributeMap attrib = mMapper.GetAttribute(tmpType, command.FieldClause[j].ToString());
								if (attrib != null)
								{
									attributes.Add(attrib);
								} // if
								else
								{
									// we raise it, if and only if the suppress exception
									// is set to false
									if (!mSuppressException)
									{ NoValueInQueryException.Publish(); }
								} // else
							} // for
							// The array keeps FieldClause order, which fixes both the SET order
							// and the parameter order.
							attribs = new AttributeMap[attributes.Count];
							attributes.CopyTo(attribs);
						} // else

						// if we didn't have a where clause, we will only using the
						// key field, other wise we will using the where clause
						if (command.WhereClause == null)
						{
							conditionFields = mMapper.GetIdentifiers(tmpType);
							if (conditionFields.Length <= 0)
							{
								// check the attribute
								NoIdentifierException.Publish(tmpType);
								break;
							}

							// command string
							buffer = new StringBuilder();
							BuildUpdateRecordClause(entity, attribs, conditionFields, buffer);
							// command
							if (command_obj != null)
							{ command_obj.Dispose(); }
							command_obj = mDialect.CreateCommand();
							command_obj.CommandText = buffer.ToString();

							// parameters,
							// first the set
							for (int j = 0; j < attribs.Length; j++)
							{
								if (!attribs[j].IsIdentifier)
								{
									IDataParameter param = mDialect.CreateParameter(
										attribs[j].DataAttribute, attribs[j].ObjectAttributeType);
									command_obj.Parameters.Add(param);
								}
							} // for j
								// second the condition parameter
							for (int j = 0; j < conditionFields.Length; j++)
							{
								IDataParameter param = mDialect.CreateParameter(
									conditionFields[j].DataAttribute, conditionFields[j].ObjectAttributeType);
								command_obj.Parameters.Add(param);
							} // for j
						} // if [where variable]
						else
						{
							// command string
							buffer = new StringBuilder();
							BuildUpdateRecordClause(entity, attribs, command.WhereClause, buffer, valueStack);
							// command
							if (command_obj != null)
							{ command_obj.Dispose(); }
							command_obj = mDialect.CreateCommand();
							command_obj.CommandText = buffer.ToString();

							// parameters,
							// first the set
							for (int j = 0; j < attribs.Length; j++)
							{
								if (!attribs[j].IsIdentifier)
								{
									IDataParameter param = mDialect.CreateParameter(
										attribs[j].DataAttribute, attribs[j].ObjectAttributeType);
									command_obj.Parameters.Add(param);
								}
							} // for j
								// second the condition parameter
							for (int j = 0; j < valueStack.Count; j++)
							{
								// Condition parameters are named con plus the index, with no
								// ParameterStart prefix, and typed by each value's runtime type.
								IDataParameter param = mDialect.CreateParameter(
									"con" + j.ToString(), valueStack[j].GetType());
								command_obj.Parameters.Add(param);
							} // for j
						} //
					} // if [type change]

					// update the values
					int columns = 0;
					if (command.WhereClause == null)
					{
						for (int j = 0; j < attribs.Length; j++)
						{
							if (!attribs[j].IsIdentifier)
							{
								IDataParameter param = (IDataParameter)command_obj.Parameters[columns];
								object attributeValue = mMapper.GetObjectAttributeValue(val,
									attribs[j].ObjectAttribute);
								param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
								columns++;
							}
						} //for
						for (int j = 0; j < conditionFields.Length; j++)
						{
							System.Data.IDataParameter param = (System.Data.IDataParameter)command_obj.Parameters[columns];
							object attributeValue = mMapper.GetObjectAttributeValue(val,
								conditionFields[j].ObjectAttribute);
							param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
							columns++;
						} // for
					} // if [no where condition]
					else
					{
						for (int j = 0; j < attribs.Length; j++)
						{
							if (!attribs[j].IsIdentifier)
							{
								IDataParameter param = (IDataParameter)command_obj.Parameters[columns];
								object attributeValue = mMapper.GetObjectAttributeValue(val,
									attribs[j].ObjectAttribute);
								param.Value = (attributeValue != null) ? attributeValue : DBNull.Value;
								columns++;
							}
						} //for
						// These values come from the query, not from val, so every object is
						// updated with the same WHERE values.
						for (int j = 0; j < valueStack.Count; j++)
						{
							System.Data.IDataParameter param = (System.Data.IDataParameter)command_obj.Parameters[columns];
							param.Value = valueStack[j];
							columns++;
						} // for
					} // else

					// now update it
					this.ExecuteNonQuery(command_obj, false);
				} // for

				// final
				if (command_obj != null)
				{ command_obj.Dispose(); }
			} // else
		} // Execute

		/// <summary>
		/// With a DeleteClause, the listed objects are deleted by identifier through DeleteObjects.
		/// Otherwise FromClause must be a Type, and every row of its table that matches WhereClause
		/// is deleted in one statement; a null WhereClause deletes all rows.
		/// </summary>
		protected virtual void Execute(DeleteQuery command)
		{
			// check
			if (command.DeleteClause == null &&
				command.FromClause == null &&
				!mSuppressException)
			{
				NoValueInQueryException.Publish();
			} // if

			// if the command defines the delete clause, we pass it to
			// the appropriate delete method
			if (command.DeleteClause != null)
			{
				IList delObj = (IList)command.DeleteClause;
				this.DeleteObjects(delObj);
			} // if
			// otherwise we work on the statements
			else
			{
				// init
				ObjectMap entity = mMapper.GetEntity((Type)command.FromClause);
				StringBuilder buffer = new StringBuilder();
				ArrayList valueStack = new ArrayList();

				// 1. build the command
				this.BuildDeleteRecordClause(entity, command.WhereClause, buffer, valueStack);
				IDbCommand execCommand = mDialect.CreateCommand();
				execCommand.CommandText = buffer.ToString();

				// 2. add the parameters
				for (int j = 0; j < valueStack.Count; j++)
				{
					IDataParameter param = mDialect.CreateParameter(
						"@con" + j.ToString(), valueStack[j].GetType());
					param.Value = valueStack[j];
					execCommand.Parameters.Add(param);
				} // for j

				// 3. execute
				this.ExecuteNonQuery(execCommand, true);
			} // else
		} // Execute

		/// <summary>
		/// Builds and runs a one-table SELECT. Without SelectedFields every mapped attribute is
		/// selected; otherwise each named field is resolved in order. The same array drives both
		/// the column list and the positional mapping of reader columns back onto new objects.
		/// </summary>
		protected virtual ExecuteResult SelectSingleEntity(ObjectMap entity, SelectQuery command)
		{
			ArrayList valueStack = new ArrayList();
			StringBuilder buffer = new StringBuilder();
			AttributeMap[] attribMaps = null;
			// without Fields, the Distinct names are the columns
			IList fields = command.SelectedFields;

			// we only select the field specified
			if (fields == null)
			{ attribMaps = mMapper.GetAttributes(entity.ObjectEntity); }
			else
			{ 
				attribMaps = new AttributeMap[fields.Count];
				for (int i = 0; i < fields.Count; i++)
				{
					attribMaps[i] = mMapper.GetAttribute(entity.ObjectEntity,
						fields[i].ToString());
				} // for
			} // else

			IDbCommand execCommand = mDialect.CreateCommand();
			this.BuildSelectOneEntityClause(entity, attribMaps, command.WhereClause,
				buffer, valueStack, command);
			execCommand.CommandText = buffer.ToString();
			// add the parameters
			for (int i = 0; i < valueStack.Count; i++)
			{
				// ParameterStart + con + index is exactly the text ParseCondition wrote for each
				// placeholder, so names and values line up one to one.
				IDataParameter param = mDialect.CreateParameter(
					sql.ParameterStart + "con" + i.ToString(), valueStack[i].GetType());
				param.Value = valueStack[i];
				execCommand.Parameters.Add(param);
			}

			IList temp = this.ExecuteReaderOneEntity(entity, attribMaps, execCommand, true);
			return new ExecuteResult(temp);
		} // SelectSingleEntity

		/// <summary>
		/// Reached for any FROM count other than one, including zero; it always throws
		/// NotSupportedException.
		/// </summary>
		protected virtual ExecuteResult SelectMultiEntity(ObjectMap[] entities, SelectQuery command)
		{
			throw new NotSupportedException("Sorry multi-table selection is not yet supported");
		} // SelectMultiEntity

		/// <summary>
		/// Resolves each FromClause entry, which must be a Type, to its entity map. Exactly one
		/// entity goes to SelectSingleEntity; any other count goes to SelectMultiEntity.
		/// </summary>
		protected virtual ExecuteResult Execute(SelectQuery command)
		{
			// init
			ExecuteResult ret = null;

			// check
			if (command.FromClause == null &&
				!mSuppressException)
			{
				QuerySyntaxException.Publish(DataExceptionConstants.EntityNotSpecified);
			} // if

			// create a list of entity instance from what we got
			// in the from clause
			ObjectMap[] entities = new ObjectMap[command.FromClause.Count];
			for (int i = 0; i < command.FromClause.Count; i++)
			{
				entities[i] = mMapper.GetEntity((Type)command.FromClause[i]);
			} // for i

			// process the command based on the entity length
			if (entities.Length == 1)
			{
				// select the entity
				ret = this.SelectSingleEntity(entities[0], command);
			}
			else
			{
				// select from variable
				ret = this.SelectMultiEntity(entities, command);
			} // else

			// final
			return ret;
		} // Execute

		/// <summary>
		/// Runs each contained query inside one transaction and commits when all of them succeed,
		/// returning the last non-null result through ProcessResult. SilentError is forced off
		/// meanwhile, so a failure inside any query throws and reaches the catch, which rolls
		/// everything back. The failure is then translated, logged when AutoPublishError is set,
		/// and thrown unless errors are suppressed or SilentError is in force.
		/// </summary>
		protected virtual ExecuteResult Execute(TransactionQuery command)
		{
			// init
			ExecuteResult result = null;

			// begin transaction
			object transData = this.BeginTransaction();

			// get transaction events
			QueryCollection eventCollection = command.Transaction.Commands;

			// turn off the silent error
			bool prevSilentError = DataTierSettings.SilentError;
			// SilentError is set on the DataTierSettings type, not on this instance, so it applies
			// to every database object until it is restored. The old value is written back only
			// when it was true, because otherwise the forced false already equals it.
			DataTierSettings.SilentError = false;

			// run
			try
			{
				// loop commands
				for (int i = 0; i < eventCollection.Count; i++)
				{
					// Contained queries go through the general dispatcher, so a nested
					// TransactionQuery calls BeginTransaction again and gets a token that does not
					// own the transaction; only this outer level commits.
					ExecuteResult tempRes = this.Execute(eventCollection[i]);
					result = ProcessResult(result, tempRes);
				}

				// commit - the result set will be overwrite
				// if there are any..
				this.CommitTransaction(transData);

				// restore silent error
				if (prevSilentError)
				{ DataTierSettings.SilentError = prevSilentError; }
			}
			catch (System.Exception e)
			{
				// cancel
				this.CancelTransaction(transData);

				// restore silent error
				if (prevSilentError)
				{ DataTierSettings.SilentError = prevSilentError; }

				// process
				if (!mSuppressException)
				{
					DataExceptionBase teltaniaException = mDialect.ParseException(e);
					if (DataTierSettings.AutoPublishError)
					{
						Log.Error(teltaniaException);
					}
					if (!DataTierSettings.SilentError)
					{
						throw teltaniaException;
					}
				}
			} // catch

			// send it back
			return result;
		} // Execute

		/// <summary>
		/// Keeps the newest non-null result, and a null newResult leaves oldResult in place.
		/// Example: results null, R1, null in turn give R1.
		/// </summary>
		protected virtual ExecuteResult ProcessResult(ExecuteResult oldResult, ExecuteResult newResult)
		{
			ExecuteResult teltaniaRes = oldResult;
			if (newResult != null)
			{ teltaniaRes = newResult; }
			return teltaniaRes;
		} // ProcessResult
	#endregion
	} // AbstractSqlDatabase
} // Teltania.Data.Database.Sql
