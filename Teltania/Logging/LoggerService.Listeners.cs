/*
 * Filters entries by priority and tag and passes them to the registered listeners, either at once
 * or through a queue drained on a thread-pool thread. Delivery, draining, scope changes and
 * shutdown all run under the lock on the listener list. Every scope change and shutdown drains the
 * queue first.
 */
using System.Linq;
using System.Threading;
using Teltania.Collections;

namespace Teltania.Logging
{
    internal sealed partial class LoggerService
    {
        private List<ILogListener> listeners;
        /// <summary>
        /// An empty array means no tag filter.
        /// </summary>
        private string[] tagFilter = new string[0];
        private int lastScopeId;

        public void RegisterListener(ILogListener listener)
        {
            lock (this.listeners)
            {
                this.listeners.Add(listener);
            }
        }

        public void UnregisterListener(ILogListener listener)
        {
            lock (this.listeners)
            {
                this.listeners.Remove(listener);
            }
        }

        public void SetPriorityFilter(int priorityLevel)
        {
            this.minimumPriority = priorityLevel;
        }

        /// <summary>
        /// No tags lets every entry through.
        /// </summary>
        public void SetTagFilter(params string[] tags)
        {
            // Null clears the filter, like an empty list.
            this.tagFilter = tags ?? new string[0];
        }

        public bool ShouldLog(int logPriority)
        {
            return logPriority >= this.minimumPriority;
        }

        public bool ShouldLog(ILogEntry entry)
        {
            // The array is read once, so a concurrent SetTagFilter cannot swap it in the middle of
            // one check.
            string[] tags = this.tagFilter;
            // Priority is checked first, then the tags. For example, with the filter {"Error"} an
            // entry tagged only "Warning" is dropped.
            return this.ShouldLog(entry.Priority) && (tags.Length == 0 || entry.Tags.Any(tag => tags.Contains(tag)));
        }

        /// <summary>
        /// Synchronous mode hands the entry to the listeners at once; asynchronous mode queues it
        /// for a pool thread, or delivers the queue at once when it holds maximumSize entries.
        /// </summary>
        public void Write(ILogEntry entry)
        {
            // After Shutdown every write is ignored.
            if (this.finished || !this.ShouldLog(entry))
            {
                return;
            }

            if (this.mode == LogMode.Synchronous)
            {
                this.Deliver(entry);
                return;
            }

            this.queue.Enqueue(entry);
            if (this.queue.Count >= this.maximumSize)
            {
                // A full queue is drained by the writing thread itself.
                this.Flush(null);
            }
            else if (!this.running)
            {
                // Set before queuing so that only one drain is pending; Flush clears it again.
                this.running = true;
                ThreadPool.QueueUserWorkItem(this.Flush);
            }
        }

        /// <summary>
        /// Opens a scope on every listener; returns its id for EndScope.
        /// </summary>
        internal int BeginScope(string name)
        {
            lock (this.listeners)
            {
                this.Flush(null);
                // Ids start at 1, because Deliver uses 0 to mean that no scope is open.
                int id = ++this.lastScopeId;
                this.stack.Push(id);
                foreach (ILogListener listener in this.listeners)
                {
                    // The level is the depth after the push, so the outermost scope is level 1.
                    listener.BeginScope(new LogScope(id, name), this.stack.Count);
                }

                return id;
            }
        }

        /// <summary>
        /// Closes the scope and the scopes opened inside it that are still open.
        /// </summary>
        internal void EndScope(int scopeId)
        {
            lock (this.listeners)
            {
                this.Flush(null);
                // Pops until scopeId is gone. For example, with scopes 1, 2 and 3 open,
                // EndScope(2) ends 3 at level 3 and then 2 at level 2. An id that is not open ends
                // nothing.
                while (this.stack.Count > 0 && this.stack.IndexOf(scopeId) >= 0)
                {
                    int level = this.stack.Count;
                    int id = this.stack.Pop();
                    foreach (ILogListener listener in this.listeners)
                    {
                        listener.EndScope(id, level);
                    }
                }
            }
        }

        /// <summary>
        /// Delivers what is queued, then tells every listener to shut down.
        /// </summary>
        public void Shutdown()
        {
            lock (this.listeners)
            {
                this.Flush(null);
                this.finished = true;
                foreach (ILogListener listener in this.listeners)
                {
                    listener.Shutdown();
                }

                this.listeners.Clear();
            }
        }

        private void Flush(object state)
        {
            lock (this.listeners)
            {
                // Cleared first, so a write after this point schedules a new drain.
                this.running = false;
                ILogEntry entry;
                while (this.queue.TryDequeue(out entry))
                {
                    this.Deliver(entry);
                }
            }
        }

        private void Deliver(ILogEntry entry)
        {
            lock (this.listeners)
            {
                // Takes the scope id from the stack's Last, or 0 when no scope is open.
                int scopeId = this.stack.Count > 0 ? this.stack.Last : 0;
                foreach (ILogListener listener in this.listeners)
                {
                    listener.Write(entry, scopeId, this.stack.Count);
                }
            }
        }
    }
}
