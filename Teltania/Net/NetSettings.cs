namespace Teltania.Net
{
    /// <summary>
    /// Switches for the networking layer's tracing; all are off by default.
    /// </summary>
    public static class NetSettings
    {
        public static bool EnableTracing { get; set; }
        public static bool TracePoolEvents { get; set; }
        public static bool PublishError { get; set; }
    }
}
