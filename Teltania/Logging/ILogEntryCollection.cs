using Teltania.Collections;

namespace Teltania.Logging
{
    /// <summary>
    /// A batch of log entries.
    /// </summary>
    public interface ILogEntryCollection : ICollection<ILogEntry>
    {
    }
}
