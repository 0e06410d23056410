namespace Teltania.Logging
{
    /// <summary>
    /// Priority levels of log entries.
    /// </summary>
    public static class LogPriority
    {
        public const int Release = 1;
    }
}
