/*
 * Declares the states a persistent command can take and delegate signatures for property changes,
 * command collection events and query events.
 */
using Teltania.Data;
using Teltania.Data.Query;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Database;
using Teltania.Reflection;

namespace Teltania.Data.Persistence
{
	public enum PersistentCommandStatus
	{
		Pending,
		Failed,
		Succeeded,
		Skipped
	}

	public delegate void PropertyChangedHandler(PersistentObject sender, string propertyName, object oldValue, object newValue);
	public delegate void CommandEventHandler(object sender, CommandCollection commands);
	public delegate void QueryEventHandler(object sender, QueryBase query);
}
