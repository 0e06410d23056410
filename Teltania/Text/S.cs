namespace Teltania.Text
{
    /// <summary>
    /// Accessors of the hidden strings kept by <see cref="StringPool"/>. The stored string table
    /// and its reader are not among the sources, so an accessor yields no text.
    /// </summary>
    internal static class S
    {
        internal static string _585f2bit
        {
            get { return null; }
        }
    }
}
