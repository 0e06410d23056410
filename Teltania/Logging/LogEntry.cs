/*
 * One log record: message, description, time, priority, tags and named properties. The constructor
 * stamps the local time and the Release priority.
 */
using System;
using System.Collections.Generic;

namespace Teltania.Logging
{
    /// <summary>
    /// A log entry; its tags carry the entry's LogType.
    /// </summary>
    public class LogEntry : ILogEntry
    {
        private List<string> tags = new List<string>();
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public LogEntry()
        {
            this.Priority = LogPriority.Release;
            this.Time = DateTime.Now;
        }

        public int Priority { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
        public DateTime Time { get; set; }

        public ICollection<string> Tags
        {
            // A read-only view over the list; it shows tags added later but cannot be changed
            // through it.
            get { return this.tags.AsReadOnly(); }
        }

        public IDictionary<string, object> Properties
        {
            get { return this.properties; }
        }

        public void SetTag(string value)
        {
            // Duplicate tags are kept.
            this.tags.Add(value);
        }

        public void SetProperty(string key, object value)
        {
            // The indexer overwrites an existing key instead of throwing.
            this.properties[key] = value;
        }
    }
}
