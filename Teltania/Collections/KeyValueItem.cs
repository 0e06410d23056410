namespace Teltania.Collections
{
    /// <summary>
    /// One untyped key and its value.
    /// </summary>
    public class KeyValueItem
    {
        public object Key { get; set; }
        public object Value { get; set; }
    }
}
