/*
 * Records additions, updates, deletions and property changes of persistent objects as commands in
 * a tree of command collections, which Persist hands to the parent layer in one call and then
 * clears. Begin opens a nested scope by adding a TransactionCommand to the current collection and
 * sending later commands into that transaction's own collection; End moves back to the collection
 * the transaction sits in, and Cancel also drops it. Queries built from Select run through this
 * context, so the layer's results are cached, attached here and marked stored and unmodified. Find
 * checks the cache before querying. Collection notifications and logged property changes raise
 * Changed.
 */
using System;
using System.Collections;

namespace Teltania.Data.Persistence
{
    public class PersistentContext : IPersistentContext, Data.Query.IQueryProcessor, IObjectStore, ICommandCollectionParent
    {
        public PersistentContext(IPersistentLayer parent)
        {
            // The layer is used for both running command trees and executing queries.
            mParent = parent;
            mCommands = new CommandCollection();
            // The root reports its additions, removals and clears back here, which raises Changed.
            mCommands.Parent = this;
            // New commands go to the root until Begin opens a scope.
            mCurrentCommands = mCommands;
            // A cache exists by default; setting Cache to null turns caching off, and every cache
            // use below checks for null.
            mCache = new PersistentCache();
        }

        /// <summary>
        /// Maps each id returned by Begin to its TransactionCommand. End leaves the entry in place;
        /// only Cancel removes it.
        /// </summary>
        private Hashtable mScopes = new System.Collections.Hashtable();
        private IPersistentCache mCache = null;

        public IPersistentCache Cache
        {
            get { return mCache; }
            set { mCache = value;  }
        }

        #region Actions

        /// <summary>
        /// Attaching the context lets a PersistentObject route its later property changes back
        /// here. The object is cached at once, before Persist, under whatever identifier it has
        /// now.
        /// </summary>
        public virtual void Add(IPersistentObject value)
        {
            value.Context = this;
            LogAdd(value);

            if (mCache != null)
                mCache.Save(value);
        }

        /// <summary>
        /// A null array is ignored; each element goes through the single-object Add in order.
        /// </summary>
        public virtual void Add(params IPersistentObject[] values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                    Add(values[i]);
            }
        }

        /// <summary>
        /// Each item is cast, so an element that is not an IPersistentObject throws
        /// InvalidCastException.
        /// </summary>
        public virtual void Add(IList values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                    Add((IPersistentObject)values[i]);
            }
        }

        /// <summary>
        /// Logs a whole-object update; unlike Add and Delete, the cache is not touched.
        /// </summary>
        public virtual void Update(IPersistentObject value)
        {
            value.Context = this;
            LogUpdate(value);
        }

        public virtual void Update(params IPersistentObject[] values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                    Update(values[i]);
            }
        }

        public virtual void Update(IList values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                    Update((IPersistentObject)values[i]);
            }
        }

        /// <summary>
        /// The object leaves the cache immediately, although the database delete only happens when
        /// Persist runs.
        /// </summary>
        public virtual void Delete(IPersistentObject value)
        {
            value.Context = this;
            LogRemove(value);

            if (mCache != null)
                mCache.Remove(value);
        }

        public virtual void Delete(params IPersistentObject[] values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                    Delete(values[i]);
            }
        }

        public virtual void Delete(IList values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                    Delete((IPersistentObject)values[i]);
            }
        }

        /// <summary>
        /// Reached from PersistentObject.OnPropertyChanged; records the property-level change with
        /// its old and new values in the current collection.
        /// </summary>
        internal void DoPropertyChanged(IPersistentObject value, string propertyName, object oldValue, object newValue)
        {
            LogUpdate(value, propertyName, oldValue, newValue);

            RaiseChanged();
        }

        #endregion

        /// <summary>
        /// Each read returns a new query whose processor is this context, so executing it goes
        /// through IQueryProcessor.Execute below rather than straight to the layer.
        /// </summary>
        public Data.Query.SelectQuery Select
        {
            get 
            { 
                Data.Query.SelectQuery query = new Data.Query.SelectQuery();
                query.Processor = this;
                return query;
            }
        }

        private IPersistentLayer mParent = null;
     
        public IPersistentLayer Parent
        {
            get { return mParent; }
        }

        /// <summary>
        /// Root of the tree Persist sends and Modified inspects.
        /// </summary>
        private CommandCollection mCommands = null;
        /// <summary>
        /// Where new commands are appended: the root, or the collection of the innermost
        /// transaction opened by Begin.
        /// </summary>
        private CommandCollection mCurrentCommands = null;
        
        public CommandCollection Commands
        {
            get { return mCommands; }
            set 
            {
                // Detaches the old collection from this context and attaches the new one, so only
                // the assigned collection reports changes here.
                if (mCommands != value)
                {
                    if (mCommands != null)
                        mCommands.Parent = null;

                    mCommands = value;

                    if (mCommands != null)
                        mCommands.Parent = this;
                }
            }
        }

        protected CommandCollection CurrentCommands
        {
            get { return mCurrentCommands; }
        }

        #region Begin, End, Cancel

        /// <summary>
        /// Example: two Begin calls leave the root holding T1, T1's collection holding T2, and new
        /// commands going into T2's collection. The returned Guid is boxed as an object to pass to
        /// End or Cancel.
        /// </summary>
        public object Begin()
        {
            Guid id = Guid.NewGuid();
            TransactionCommand command = new TransactionCommand(id);
            // The transaction remembers the collection it was added to, which End and Cancel
            // return to.
            command.Parent = mCurrentCommands;
            mCurrentCommands.Add(command);

            mCurrentCommands = command.Commands;
            // The nested collection reports to this context too, so changes inside a scope also
            // raise Changed.
            mCurrentCommands.Parent = this;

            mScopes.Add(id, command);
            return id;
        }

        public void End(object scopeID)
        {
            // An unknown id is ignored.
            if (mScopes.Contains(scopeID))
            {
                TransactionCommand command = (TransactionCommand)mScopes[scopeID];
                // Ending an outer scope while an inner one is open jumps straight to the outer
                // transaction's collection's owner, leaving the inner scope.
                mCurrentCommands = command.Parent;
                mCurrentCommands.Parent = this;
            }
        }

        /// <summary>
        /// Drops the scope's transaction and the commands inside it, forgets the id, and goes
        /// back to the enclosing collection as End does.
        /// </summary>
        public void Cancel(object scopeID)
        {
            if (mScopes.Contains(scopeID))
            {
                TransactionCommand command = (TransactionCommand)mScopes[scopeID];
                command.Parent.Remove(command);
                mScopes.Remove(scopeID);
                mCurrentCommands = command.Parent;
                mCurrentCommands.Parent = this;
            }
        }

        #endregion

        /// <summary>
        /// Sends the whole tree to the layer, caches the added objects under the identifiers they
        /// now have, then clears the tree even if some commands failed, because the result is not
        /// checked.
        /// </summary>
        public void Persist()
        {
            mParent.ProcessCommands(mCommands);
            if (mCache != null)
                CacheAdded(mCommands);
            // Clearing the root makes Modified false.
            mCommands.Clear();
        }

        /// <summary>
        /// Walks the tree depth first. Commands inside a transaction count only after SetStatus in
        /// the layer has marked them Succeeded when the whole transaction ran.
        /// </summary>
        private void CacheAdded(CommandCollection commands)
        {
            for (int i = 0; i < commands.Count; i++)
            {
                if (commands[i] is TransactionCommand)
                    CacheAdded(((TransactionCommand)commands[i]).Commands);
                else if ((commands[i] is AddObjectCommand) && (commands[i].Status == PersistentCommandStatus.Succeeded))
                    mCache.Save(((AddObjectCommand)commands[i]).Target);
            }
        }

        #region Commands

        /// <summary>
        /// Each Log method wraps the object in one command type and appends it through LogCommand,
        /// so inside a Begin scope it lands in that transaction.
        /// </summary>
        protected void LogAdd(IPersistentObject value)
        {
            AddObjectCommand command = new AddObjectCommand(value);
            LogCommand(command);
        }

        protected void LogRemove(IPersistentObject value)
        {
            RemoveObjectCommand command = new RemoveObjectCommand(value);
            LogCommand(command);
        }

        protected void LogUpdate(IPersistentObject value)
        {
            UpdateObjectCommand command = new UpdateObjectCommand(value);
            LogCommand(command);
        }

        protected void LogUpdate(IPersistentObject value, string propertyName, object oldValue, object newValue)
        {
            UpdatePropertyCommand command = new UpdatePropertyCommand(value, propertyName, oldValue, newValue);
            LogCommand(command);
        }

        protected void LogCommand(PersistentCommand command)
        {
            mCurrentCommands.Add(command);
        }

        #endregion

        /// <summary>
        /// Looks in the cache by type and id first; only a miss reaches the database.
        /// </summary>
        public IPersistentObject Find(Type objectType, object id)
        {
            IPersistentObject instance = null;

            if (mCache != null)
                instance = mCache.Find(objectType, id);

            if (instance == null)
            {
                // The id is cast to IComparable, so an id that does not implement it throws
                // InvalidCastException. The query runs through this context's Execute, which
                // processes its results too.
                instance = (IPersistentObject)Select.From(objectType).Where.Equal("ID", (IComparable)id).Execute().AsSingleObject;
                if (instance != null)
                {
                    if (mCache != null)
                        mCache.Save(instance);

                    // A stored, unmodified flag makes the layer treat a later Add of this object
                    // as an update instead of an insert.
                    if (instance is PersistentObject)
                    {
                        PersistentObject po = (PersistentObject)instance;
                        po.SetModifiedFlag(false);
                        po.SetPersistentFlag(true);
                    }
                }
            }
            return instance;
        }

        #region DesignHelper

        /// <summary>
        /// True whenever the root holds any command, including an empty transaction left by Begin.
        /// </summary>
        public bool Modified
        {
            get { return (mCommands.Count != 0); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Writes the tree to the log, with each transaction as a nested log scope and each other
        /// command as its status and ToString text.
        /// </summary>
        private void ViewCommands()
        { 
            CommandCollection commands = mCommands;
            if (commands.Count > 0)
            {
                object id = Log.Start("Persistent Commands");
                LogCommands(commands);
                Log.End(id);
            }
            else
                Log.Information("Persistent Commands: -empty-");
        }

        private void LogCommands(CommandCollection commands) 
        {
            for (int i = 0; i < commands.Count; i++)
            {
                PersistentCommand command = commands[i];
                if (command is TransactionCommand)
                {
                    object id = Log.Start("Transaction");
                    LogCommands(((TransactionCommand)command).Commands);
                    Log.End(id);
                }
                else
                    Log.Information(string.Format("{0} - {1}", command.Status, command));
            }
        }

        #endregion

        #region Changed

        private EventHandler mChangedHandler;

        public event EventHandler Changed
        {
            add { mChangedHandler += value; }
            remove { mChangedHandler -= value; }
        }

        /// <summary>
        /// Reads the delegate into a local once so the null check and the call see the same
        /// handlers.
        /// </summary>
        private void RaiseChanged()
        {
            EventHandler handler = mChangedHandler;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region IObjectStore

        /// <summary>
        /// A value that is not an IPersistentObject is not added; IncompatibleTypeException.Publish
        /// gets it together with the type it was expected to have.
        /// </summary>
        void IObjectStore.Add(object value)
        {
            if (value is IPersistentObject)
                Add((IPersistentObject)value);
            else
                Teltania.Exceptions.IncompatibleTypeException.Publish(value, typeof(IPersistentObject));
        }

        void IObjectStore.Update(object value)
        {
            if (value is IPersistentObject)
                Update((IPersistentObject)value);
            else
                Teltania.Exceptions.IncompatibleTypeException.Publish(value, typeof(IPersistentObject));
        }

        void IObjectStore.Delete(object value)
        {
            if (value is IPersistentObject)
                Delete((IPersistentObject)value);
            else
                Teltania.Exceptions.IncompatibleTypeException.Publish(value, typeof(IPersistentObject));
        }

        object IObjectStore.Find(Type objectType, object id)
        {
            return Find(objectType, id);
        }

        #endregion

        #region IQueryProcessor

        /// <summary>
        /// The layer executes the query; its results are then cached and attached here before being
        /// returned.
        /// </summary>
        ExecuteResult Data.Query.IQueryProcessor.Execute(Data.Query.QueryBase command)
        {
            ExecuteResult results = mParent.Execute(command);
            ProcessQueryResults(results);

            return results;
        }

        /// <summary>
        /// Items that are not IPersistentObject, such as plain values, are left untouched. Each
        /// persistent item is cached, attached to this context and, when it is a PersistentObject,
        /// marked stored and unmodified so later edits are tracked from a clean state.
        /// </summary>
        private void ProcessQueryResults(ExecuteResult results)
        {
            IList list = results.AsList;
            for (int i = 0; i < list.Count; i++)
            {
                object item = list[i];
                if (item is IPersistentObject)
                {
                    IPersistentObject value = (IPersistentObject)item;

                    if (mCache != null)
                        mCache.Save(value);

                    value.Context = this;

                    if (item is PersistentObject)
                    {
                        PersistentObject po = (PersistentObject)item;
                        po.SetModifiedFlag(false);
                        po.SetPersistentFlag(true);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Any clear, addition or removal in a collection parented here raises Changed.
        /// </summary>
        void ICommandCollectionParent.ItemsCleared(CommandCollection sender)
        {
            RaiseChanged();
        }

        void ICommandCollectionParent.ItemsAdded(CommandCollection sender, object value)
        {
            RaiseChanged();
        }

        void ICommandCollectionParent.ItemsRemoved(CommandCollection sender, object value)
        {
            RaiseChanged();
        }

        /// <summary>
        /// Public entry point that writes the current command tree to the log.
        /// </summary>
        public void Debug_LogCommands()
        {
            ViewCommands();
        }
    }
}
