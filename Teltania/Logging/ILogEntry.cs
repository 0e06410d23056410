using System;
using System.Collections.Generic;

namespace Teltania.Logging
{
	/// <summary>
	/// A representation of the entry to be logged.
	/// </summary>
	public interface ILogEntry
	{
		/// <summary>
		/// Priority is compared against the logger's priority filter.
		/// </summary>
		int Priority { get; set; }
		string Message { get; set; }
		string Description { get; set; }
		/// <summary>
		/// Tags are read-only collections that change through SetTag and SetProperty.
		/// </summary>
		ICollection<string> Tags { get; }
		IDictionary<string, object> Properties { get; }
		/// <summary>
		/// Time is settable, so the entry's time can be set rather than read from the clock.
		/// </summary>
		DateTime Time { get; set; }
		/// <summary>
		/// Adds a tag used by the logger's tag filter.
		/// </summary>
		void SetTag(string value);
		void SetProperty(string key, object value);
	}
}
