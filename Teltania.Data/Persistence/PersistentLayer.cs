/*
 * Executes queries and the command trees that contexts produce against an IDatabase, raising
 * before and after events around both. ProcessCommands simplifies each collection level, merging
 * or skipping redundant commands for the same object, then sends each object command to
 * ProcessAdd, ProcessUpdate or ProcessRemove by command type and by whether the object is already
 * stored. Outside a transaction each operation runs at once and sets its own status; inside one it
 * only appends queries to a TransactionQuery, which the outermost transaction executes as one
 * unit. Interceptors registered per type can add queries to an object's operation. Failures are
 * recorded on the commands and rethrown unless settings silence them.
 */
using System;
using System.Collections;

namespace Teltania.Data.Persistence
{
    public class PersistentLayer : IPersistentLayer, Data.Query.IQueryProcessor
    {
        public event QueryEventHandler BeforeExecuteQuery;
        /// <summary>
        /// Each Raise method copies the event delegate to a local so the null check and the call
        /// see the same handlers.
        /// </summary>
        protected void RaiseBeforeExecuteQuery(Data.Query.QueryBase query)
        {
            QueryEventHandler handler = BeforeExecuteQuery;
            if (handler != null)
                handler(this, query);
        }

        public event QueryEventHandler AfterExecuteQuery;
        protected void RaiseAfterExecuteQuery(Data.Query.QueryBase query)
        {
            QueryEventHandler handler = AfterExecuteQuery;
            if (handler != null)
                handler(this, query);
        }

        public event CommandEventHandler BeforeProcessCommands;
        protected void RaiseBeforeProcessCommands(CommandCollection commands)
        {
            CommandEventHandler handler = BeforeProcessCommands;
            if (handler != null)
                handler(this, commands);
        }

        public event CommandEventHandler AfterProcessCommands;
        protected void RaiseAfterProcessCommands(CommandCollection commands)
        {
            CommandEventHandler handler = AfterProcessCommands;
            if (handler != null)
                handler(this, commands);
        }

        private IDatabase mDatabase;
        /// <summary>
        /// Maps an object type to the ArrayList of interceptors registered for it; created on the
        /// first registration and null until then.
        /// </summary>
        private Hashtable mInterceptors;

        public IDatabase Database
        {
            get { return mDatabase; }
            set { mDatabase = value; }
        }

        /// <summary>
        /// Each call gives a new context with its own command tree and cache, all sharing this
        /// layer.
        /// </summary>
        public IPersistentContext CreateContext()
        {
            return new PersistentContext(this);
        }

        /// <summary>
        /// Interceptors run in registration order; registering the same one twice makes it run
        /// twice.
        /// </summary>
        public void RegisterInterceptor(IPersistentInterceptor interceptor, Type objectType)
        {
            if (mInterceptors == null)
                mInterceptors = new Hashtable();

            IList list = null;
            if (mInterceptors.Contains(objectType))
                list = (IList)mInterceptors[objectType];
            else
            {
                list = new ArrayList();
                mInterceptors.Add(objectType, list);
            }

            list.Add(interceptor);
        }

        /// <summary>
        /// Returns null when none are registered. The key is the exact runtime type, so an instance
        /// of a subclass does not get the interceptors of its base type.
        /// </summary>
        protected IList GetInterceptors(Type objectType)
        {
            IList list = null;
            if ((mInterceptors != null) && mInterceptors.Contains(objectType))
                list = (IList)mInterceptors[objectType];

            return list;
        }

        /// <summary>
        /// If OnExecuteQuery throws, AfterExecuteQuery is not raised.
        /// </summary>
        ExecuteResult Data.Query.IQueryProcessor.Execute(Data.Query.QueryBase command)
        {
            if (BeforeExecuteQuery != null)
                RaiseBeforeExecuteQuery(command);

            ExecuteResult results = OnExecuteQuery(command);

            if (AfterExecuteQuery != null)
                RaiseAfterExecuteQuery(command);

            return results;
        }

        /// <summary>
        /// Returns true only when the top-level batch reports no failed commands.
        /// </summary>
        public bool ProcessCommands(CommandCollection commands)
        {
            if (BeforeProcessCommands != null)
                RaiseBeforeProcessCommands(commands);

            bool success = OnProcessCommands(commands);

            if (AfterProcessCommands != null)
                RaiseAfterProcessCommands(commands);

            return success;
        }

        #region Operation

        /// <summary>
        /// A null query marks the top level, where each operation runs against the database
        /// immediately.
        /// </summary>
        protected virtual bool OnProcessCommands(CommandCollection commands)
        {
            bool success = true;

            success = (ProcessBatch(commands, null) == 0);

            return success;
        }

        /// <summary>
        /// Builds a new list for one collection level, keeping at most one pending operation per
        /// object where possible. Transactions are not merged across levels; their contents are
        /// simplified when ProcessBatch reaches them. Example for a new object: Add, a property
        /// change, then Remove leaves neither command in the list, so nothing is sent. For a stored
        /// object, Update then Remove leaves only the Remove.
        /// </summary>
        protected CommandCollection SimplifyBatch(CommandCollection commands)
        {
            CommandCollection newCommands = new CommandCollection();

            // stores last id commands
            Hashtable idTable = new Hashtable();
            object id = null;

            for (int i = 0; i < commands.Count; i++)
            {
                PersistentCommand command = commands[i];

                // Failed commands from an earlier run are tried again; Succeeded and Skipped ones
                // are left out.
                if ((command.Status == PersistentCommandStatus.Pending) || (command.Status == PersistentCommandStatus.Failed))
                {
                    if (command is PersistentObjectCommand)
                    {
                        PersistentObjectCommand poCommand = (PersistentObjectCommand)command;
                        IPersistentObject value = poCommand.Target;

                        // The identifier is the table key, so stored objects with equal ids merge
                        // even when they are different instances. New objects may all still share
                        // an unassigned auto id, so they merge only with themselves.
                        id = value.Persistent ? value.GetIdentifier() : value;

                        if (idTable.Contains(id))
                        {
                            PersistentCommand last = (PersistentCommand)idTable[id];

                            // A second Add is kept only right after a Remove, so Remove then Add
                            // on the same object runs both, in that order.
                            if (command is AddObjectCommand)
                            {
                                if (last is RemoveObjectCommand)
                                {
                                    newCommands.Add(command);
                                    idTable.Remove(id);
                                    idTable.Add(id, command);
                                }
                                else
                                    command.Status = PersistentCommandStatus.Skipped;
                            }
                            else if (command is RemoveObjectCommand)
                            {
                                // A delete after a queued change removes that change. A stored
                                // object still needs the Remove itself queued.
                                if ((last is AddObjectCommand) || (last is UpdatePropertyCommand) || (last is UpdateObjectCommand))
                                {
                                    // Only the single command held in the table is taken out,
                                    // since any other command for this id was already skipped.
                                    newCommands.Remove(last);
                                    idTable.Remove(id);
                                    if (value.Persistent)
                                    {
                                        newCommands.Add(command);
                                        idTable.Add(id, command);
                                    }
                                }
                                else
                                    command.Status = PersistentCommandStatus.Skipped;
                            }
                            else
                                command.Status = PersistentCommandStatus.Skipped;
                        }
                        else
                        {
                            newCommands.Add(command);
                            idTable.Add(id, command);
                        }
                    }
                    else
                        newCommands.Add(command);
                }
            }

            idTable.Clear();

            return newCommands;
        }

        /// <summary>
        /// Returns how many commands at this level failed. A null query runs each operation now; a
        /// non-null one only collects its queries into that transaction.
        /// </summary>
        protected virtual int ProcessBatch(CommandCollection commands, Data.Query.TransactionQuery query)
        {
            int errors = 0;

            commands = SimplifyBatch(commands);

            for (int i = 0; i < commands.Count; i++)
            {
                PersistentCommand command = commands[i];
                if (command is PersistentObjectCommand)
                {
                    PersistentObjectCommand targetCommand = (PersistentObjectCommand)command;
                    IPersistentObject target = targetCommand.Target;

                    // The flag is read at dispatch, after earlier commands may have changed it. At
                    // the top level, Remove then Add on a stored object first deletes it, clearing
                    // the flag, so the Add goes to ProcessAdd and inserts it again.
                    if (target.Persistent)
                    {
                        // For a stored object an Add is written as an update.
                        if ((command is AddObjectCommand) || (command is UpdatePropertyCommand) || (command is UpdateObjectCommand))
                            ProcessUpdate(targetCommand, query);
                        else if (command is RemoveObjectCommand)
                            ProcessRemove(targetCommand, query);
                    }
                    else
                    {
                        // A Remove on an object that was never stored is not sent anywhere.
                        if (command is AddObjectCommand)
                            ProcessAdd(targetCommand, query);
                        else if ((command is UpdatePropertyCommand) || (command is UpdateObjectCommand))
                            ProcessUpdate(targetCommand, query);
                    }

                    if (targetCommand.Status == PersistentCommandStatus.Failed)
                        errors++;
                }
                else if (command is TransactionCommand)
                {
                    TransactionCommand transactionCommand = (TransactionCommand)command;
                    // An empty transaction is skipped and its status is not set.
                    if (transactionCommand.Commands.Count > 0)
                    {
                        Data.Query.TransactionQuery activeQuery = new Data.Query.TransactionQuery();

                        // Gathers the queries of this transaction's commands, with nested
                        // transactions folded in, into activeQuery.
                        ProcessBatch(transactionCommand.Commands, activeQuery);

                        if (activeQuery.Transaction.Commands.Count > 0)
                        {
                            // Inside an outer transaction the gathered queries become one
                            // sub-query of it, and the outermost SetStatus later marks this
                            // transaction and its commands through recursion.
                            if (query != null)
                                query.Transaction.Commands.Add(activeQuery);
                            else
                            {
                                object id = null;

                                bool log = Settings.DataTierSettings.LogCommand;
                                if (log)
                                    id = Log.Start("[" + GetType().Name + "] Transaction");

                                try
                                {
                                    // The whole transaction runs in one Execute call; SetStatus
                                    // then marks it and its pending or failed commands Succeeded
                                    // and updates their objects' flags.
                                    mDatabase.Execute(activeQuery);
                                    SetStatus(transactionCommand, PersistentCommandStatus.Succeeded, null);
                                }
                                catch (Exception e)
                                {
                                    // All commands in the transaction share this failure and
                                    // exception, but it counts as one error.
                                    SetStatus(transactionCommand, PersistentCommandStatus.Failed, e);
                                    errors++;

                                    if (Settings.DataTierSettings.AutoPublishError)
                                        Log.Error(e);

                                    // Unless errors are silent, the exception leaves
                                    // ProcessCommands, so the rest of the batch and
                                    // AfterProcessCommands are skipped.
                                    if (!(Settings.DataTierSettings.SilentError))
                                        throw e;
                                }

                                if (log)
                                    Log.End(id);                            
                            }
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Sets the status of a transaction that ran and of the commands gathered into it (those
        /// not skipped). On success their objects are stored and unmodified, a removed one is no
        /// longer persistent, as after a single command.
        /// </summary>
        private void SetStatus(PersistentCommand command, PersistentCommandStatus status, Exception error)
        {
            command.Status = status;
            command.Error = error;
            if (command is TransactionCommand)
            {
                CommandCollection commands = ((TransactionCommand)command).Commands;
                for (int i = 0; i < commands.Count; i++)
                {
                    if ((commands[i].Status == PersistentCommandStatus.Pending) || (commands[i].Status == PersistentCommandStatus.Failed))
                        SetStatus(commands[i], status, error);
                }
            }
            else if ((status == PersistentCommandStatus.Succeeded) && (command is PersistentObjectCommand) && (((PersistentObjectCommand)command).Target is PersistentObject))
            {
                PersistentObject po = (PersistentObject)((PersistentObjectCommand)command).Target;
                po.SetPersistentFlag(!(command is RemoveObjectCommand));
                po.SetModifiedFlag(false);
            }
        }

        /// <summary>
        /// Outside a transaction the insert runs now and sets the command's status and flags;
        /// inside one it only appends queries, and status comes later from SetStatus.
        /// </summary>
        protected virtual void ProcessAdd(PersistentObjectCommand command, Data.Query.TransactionQuery query)
        {
            IPersistentObject target = command.Target;
            object id = null;

            bool log = Settings.DataTierSettings.LogCommand;
            if (log)
                id = Log.Start("[" + GetType().Name + "] ADD");

            if (target is ITimeStampedObject)
            {
                ITimeStampedObject value = (ITimeStampedObject)target;
                // Created and modified times get the same instant before any query is built, so
                // the insert and any interceptor see them.
                DateTime now = Clock.Now;

                value.SetCreatedOn(now);
                value.SetModifiedOn(now);
            }

            IList interceptors = GetInterceptors(target.GetType());
            Data.Query.TransactionQuery tempQuery = null;
            if (interceptors != null)
            {
                tempQuery = new Data.Query.TransactionQuery();
                // The insert comes first, and interceptors may append further queries after it.
                tempQuery.Transaction.Commands.Add(new Data.Query.InsertQuery(target));

                for (int i = 0; i < interceptors.Count; i++)
                {
                    IPersistentInterceptor interceptor = (IPersistentInterceptor)interceptors[i];
                    interceptor.ProcessAdd(target, tempQuery);
                }
            }

            if (query == null)
            {
                try
                {
                    // The temporary transaction runs only if an interceptor added a query.
                    // Example: one interceptor adding one query gives a count of 2, so both run
                    // together; with none added the count stays 1 and a plain insert runs.
                    if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                        mDatabase.Execute(tempQuery);
                    else
                    {
                        mDatabase.Insert(target).Execute();
                    }

                    command.Status = PersistentCommandStatus.Succeeded;

                    if (target is PersistentObject)
                    {
                        PersistentObject po = (PersistentObject)target;
                        // Marking the object stored makes later Add or Update commands for it go
                        // to ProcessUpdate.
                        po.SetPersistentFlag(true);
                        po.SetModifiedFlag(false);
                    }
                }
                catch (Exception e)
                {
                    command.Status = Data.Persistence.PersistentCommandStatus.Failed;
                    command.Error = e;
                    if (Settings.DataTierSettings.AutoPublishError)
                        Log.Error(e);

                    if (!Settings.DataTierSettings.SilentError)
                        throw e;
                }
            }
            else
            {
                if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                    query.Transaction.Commands.Add(tempQuery);
                else
                    query.Transaction.Commands.Add(new Data.Query.InsertQuery(target));
            }

            if (log)
                Log.End(id);

        }

        /// <summary>
        /// Works as ProcessAdd does, with a delete query and no timestamps.
        /// </summary>
        protected virtual void ProcessRemove(PersistentObjectCommand command, Data.Query.TransactionQuery query)
        {
            IPersistentObject target = command.Target;
            object id = null;

            bool log = Settings.DataTierSettings.LogCommand;
            if (log)
                id = Log.Start("[" + GetType().Name + "] REMOVE");

            IList interceptors = GetInterceptors(target.GetType());
            Data.Query.TransactionQuery tempQuery = null;
            if (interceptors != null)
            {
                tempQuery = new Data.Query.TransactionQuery();
                tempQuery.Transaction.Commands.Add(new Data.Query.DeleteQuery(target));

                for (int i = 0; i < interceptors.Count; i++)
                {
                    IPersistentInterceptor interceptor = (IPersistentInterceptor)interceptors[i];
                    interceptor.ProcessRemove(target, tempQuery);
                }
            }

            if (query == null)
            {
                try
                {
                    if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                        mDatabase.Execute(tempQuery);
                    else
                        mDatabase.Delete(target).Execute();

                    command.Status = PersistentCommandStatus.Succeeded;

                    if (target is PersistentObject)
                    {
                        PersistentObject po = (PersistentObject)target;
                        // After a successful delete the object is no longer persistent, so adding
                        // it again inserts it.
                        po.SetPersistentFlag(false);
                        po.SetModifiedFlag(false);
                    }
                }
                catch (Exception e)
                {
                    command.Status = PersistentCommandStatus.Failed;
                    command.Error = e;
                    if (Settings.DataTierSettings.AutoPublishError)
                        Log.Error(e);

                    if (!Settings.DataTierSettings.SilentError)
                        throw e;
                }
            }
            else
            {
                if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                    query.Transaction.Commands.Add(tempQuery);
                else
                    query.Transaction.Commands.Add(new Data.Query.DeleteQuery(target));
            }

            if (log)
                Log.End(id);
        }

        /// <summary>
        /// Works as ProcessAdd does, with an update query for the whole object; only the modified
        /// time is stamped.
        /// </summary>
        protected virtual void ProcessUpdate(PersistentObjectCommand command, Data.Query.TransactionQuery query)
        {
            IPersistentObject target = command.Target;
            object id = null;

            // Only used for ITimeStampedObject targets, to put back the old modified time after a
            // failed immediate update.
            DateTime previousModifiedDate = Nulls.DateTime;

            bool log = Settings.DataTierSettings.LogCommand;
            if (log)
                id = Log.Start("[" + GetType().Name + "] UPDATE");

            if (target is ITimeStampedObject)
            {
                ITimeStampedObject value = (ITimeStampedObject)target;

                DateTime now = Clock.Now;
                // The old time is kept before stamping so the catch block below can restore it.
                previousModifiedDate = value.ModifiedOn;

                value.SetModifiedOn(now);
            }

            IList interceptors = GetInterceptors(target.GetType());

            Data.Query.TransactionQuery tempQuery = null;
            if (interceptors != null)
            {
                tempQuery = new Data.Query.TransactionQuery();
                tempQuery.Transaction.Commands.Add(new Data.Query.UpdateQuery(target));

                for (int i = 0; i < interceptors.Count; i++)
                {
                    IPersistentInterceptor interceptor = (IPersistentInterceptor)interceptors[i];
                    interceptor.ProcessUpdate(target, tempQuery);
                }
            }

            if (query == null)
            {
                try
                {
                    if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                        mDatabase.Execute(tempQuery);
                    else
                        mDatabase.Update(target).Execute();
                    

                    command.Status = PersistentCommandStatus.Succeeded;

                    if (command.Target is PersistentObject)
                    {
                        PersistentObject po = (PersistentObject)command.Target;
                        po.SetPersistentFlag(true);
                        po.SetModifiedFlag(false);
                    }
                }
                catch (Exception e)
                {
                    command.Status = PersistentCommandStatus.Failed;
                    command.Error = e;
                    if (command.Target is ITimeStampedObject)
                    {
                        ITimeStampedObject value = (ITimeStampedObject)target;
                        // The object keeps the modified time it had before, since the new one
                        // never reached the database.
                        value.SetModifiedOn(previousModifiedDate);
                    }

                    if (Settings.DataTierSettings.AutoPublishError)
                        Log.Error(e);

                    if (!Settings.DataTierSettings.SilentError)
                        throw e;
                }
            }
            else
            {
                if ((tempQuery != null) && (tempQuery.Transaction.Commands.Count > 1))
                    query.Transaction.Commands.Add(tempQuery);
                else
                    query.Transaction.Commands.Add(new Data.Query.UpdateQuery( target));
            }

            if (log)
                Log.End(id);
        }
        #endregion

        /// <summary>
        /// With no database set, NullOrEmptyException.Publish is called for "Database" and null is
        /// returned if that call returns.
        /// </summary>
        protected virtual ExecuteResult OnExecuteQuery(Data.Query.QueryBase command)
        {
            ExecuteResult results = null;
            if (mDatabase != null)
                results = mDatabase.Execute(command);
            else
                Teltania.Exceptions.NullOrEmptyException.Publish("Database");

            return results;
        }
    }
}
