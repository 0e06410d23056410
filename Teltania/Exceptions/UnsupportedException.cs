using System;

namespace Teltania.Exceptions
{
    /// <summary>
    /// Raised when an object is asked for an operation it does not support.
    /// </summary>
    public class UnsupportedException : ExceptionBase
    {
        public UnsupportedException(string message)
            : base(message)
        {
        }

        public object Target { get; set; }
        public object Argument { get; set; }

        [System.Diagnostics.DebuggerHidden]
        public static void Publish(object target, string message, object argument)
        {
            UnsupportedException error = new UnsupportedException(message);
            error.Target = target;
            error.Argument = argument;
            error.Process();
        }

        /// <summary>
        /// Reports a type that is not supported.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Publish(Type type)
        {
            Publish(type, null, null);
        }
    }
}
