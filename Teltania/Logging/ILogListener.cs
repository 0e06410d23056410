namespace Teltania.Logging
{
	/// <summary>
	/// The interface for any kind of log listener. There are many concrete
	/// log targets (files, databases, network loggers, gui based logs, etc).
	/// All of them however can be abstracted as an object to which log entries
	/// and log scopes can be pushed to.
	/// </summary>
	public interface ILogListener
	{
		/// <summary>
		/// Each scope carries a level so a listener can nest its output.
		/// </summary>
		void BeginScope(ILogScope scope, int scopeLevel);
		/// <summary>
		/// Closes the scope with this id at the given level.
		/// </summary>
		void EndScope(int scopeId, int scopeLevel);
		void Write(ILogEntry entry, int scopeId, int scopeLevel);
        /// <summary>
        /// Writes a batch of entries under one scope.
        /// </summary>
        void Write(ILogEntryCollection entries, int scopeId, int scopeLevel);
        /// <summary>
        /// Last call a listener receives before it is dropped.
        /// </summary>
        void Shutdown();
	}
}
