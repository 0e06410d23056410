using System;

namespace Teltania.Exceptions
{
    /// <summary>
    /// Raised when a key is added that the collection already holds.
    /// </summary>
    [TextDescription(Text = "The key {Key} already exists")]
    public class DuplicateKeyException : ExceptionBase
    {
        public object Key { get; set; }

        [System.Diagnostics.DebuggerHidden]
        public static void Publish(object key)
        {
            DuplicateKeyException error = new DuplicateKeyException();
            error.Key = key;
            error.Process();
        }
    }
}
