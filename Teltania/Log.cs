using System;
using Teltania.Logging;

namespace Teltania
{
    /// <summary>
    /// The framework's log: every call becomes a LogEntry, tagged with its LogType, written to the
    /// one LoggerService that Logger exposes.
    /// </summary>
    public static class Log
    {
        private static readonly LoggerService service = new LoggerService();

        /// <summary>
        /// The logger behind this facade; register listeners here.
        /// </summary>
        public static ILogger Logger
        {
            get { return service; }
        }

        /// <summary>
        /// Writes one entry: the message, the error's text as description, and the sender and
        /// error as the properties "Sender" and "Error".
        /// </summary>
        public static void Trace(object sender, LogType type, Exception error, string message)
        {
            LogEntry entry = new LogEntry();
            entry.Message = message;
            entry.Description = error == null ? null : error.ToString();
            entry.SetTag(type.ToString());
            entry.SetProperty("Sender", sender);
            entry.SetProperty("Error", error);
            service.Write(entry);
        }

        public static void Error(Exception error)
        {
            Trace(null, LogType.Error, error, error.Message);
        }

        public static void Warning(string format, params object[] args)
        {
            Trace(null, LogType.Warning, null, Format(format, args));
        }

        public static void Debug(string format, params object[] args)
        {
            Trace(null, LogType.Debug, null, Format(format, args));
        }

        public static void Information(string message)
        {
            Trace(null, LogType.Information, null, message);
        }

        /// <summary>
        /// Opens a scope named by the text; returns the key that End closes it with.
        /// </summary>
        public static object Start(string name)
        {
            return service.BeginScope(name);
        }

        public static void End(object scope)
        {
            service.EndScope((int)scope);
        }

        /// <summary>
        /// A text without arguments is taken as it is, braces and all.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
