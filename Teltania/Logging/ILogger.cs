namespace Teltania.Logging
{
	/// <summary>
	/// The public interface of the logging service. This object allows 
	/// listeners to be registered with it for the framework to log messages
	/// to.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Sets whether writes reach listeners at once or later.
		/// </summary>
		LogMode Mode { get; set; }
		void Shutdown();
		/// <summary>
		/// Checks the entry against the priority and tag filters.
		/// </summary>
		bool ShouldLog(ILogEntry entry);
        bool ShouldLog(int logPriority);
        /// <summary>
        /// Entries are filtered by this priority level.
        /// </summary>
        void SetPriorityFilter(int priorityLevel);
        /// <summary>
        /// An entry is kept only when it matches one of these tags.
        /// </summary>
        void SetTagFilter(params string[] tags);
		/// <summary>
		/// Passes the entry to the registered listeners.
		/// </summary>
		void Write(ILogEntry entry);
		void RegisterListener(ILogListener listener);
		void UnregisterListener(ILogListener listener);
	}
}
