namespace Teltania.Logging
{
    /// <summary>
    /// A named section of the log; the entries written while it is open belong to it.
    /// </summary>
    public interface ILogScope
    {
        int Id { get; }
        string Name { get; }
    }
}
