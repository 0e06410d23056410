namespace Teltania.Collections
{
    /// <summary>
    /// One untyped key and its value.
    /// </summary>
    public class KeyValueItem
    {
        public KeyValueItem(object key, object value)
        {
            this.Key = key;
            this.Value = value;
        }

        public object Key { get; set; }
        public object Value { get; set; }
    }
}
