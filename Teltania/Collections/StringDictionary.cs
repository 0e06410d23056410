namespace Teltania.Collections
{
    /// <summary>
    /// Dictionary keyed by string; a missing key reads as the default value (null for classes).
    /// </summary>
    public class StringDictionary<TValue> : Dictionary<string, TValue>
    {
    }
}
