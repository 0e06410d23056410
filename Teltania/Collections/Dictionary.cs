namespace Teltania.Collections
{
    /// <summary>
    /// A concrete class implementing the IDictionary (hash map) interface.
    /// </summary>
    public class Dictionary : Dictionary<object, object>
	{
		/// <summary>
		/// Keys and values are untyped objects.
		/// </summary>
		public Dictionary()
		{ }
	}
}
