using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Teltania.Exceptions;

namespace Teltania
{
    /// <summary>
    /// Base of the framework's exceptions. Publish methods build one and call Process, which logs
    /// it when LogError is set and throws it unless SilentError is set.
    /// </summary>
    public class ExceptionBase : Exception
    {
        public static bool LogError = false;

        public static bool SilentError = false;

        /// <summary>
        /// Picks the [TextDescription] text of this language; null picks the default text.
        /// </summary>
        public static string LanguageId = null;

        public ExceptionBase()
            : base()
        {
        }

        public ExceptionBase(string message)
            : base(message)
        {
        }

        public ExceptionBase(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ExceptionBase(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// The class's [TextDescription] text for LanguageId, else its default text (the one with
        /// no LanguageId), with each {Name} filled from the property Name; the given message when
        /// the class has neither.
        /// </summary>
        public override string Message
        {
            get
            {
                TextDescriptionAttribute text = null;
                foreach (TextDescriptionAttribute description in GetType().GetCustomAttributes(typeof(TextDescriptionAttribute), false))
                {
                    if (description.LanguageId == LanguageId || (text == null && description.LanguageId == null))
                    {
                        text = description;
                    }
                }

                if (text == null)
                {
                    return base.Message;
                }

                return Regex.Replace(text.Text, @"\{(\w+)\}", match =>
                {
                    PropertyInfo property = GetType().GetProperty(match.Groups[1].Value);
                    return property == null ? match.Value : Convert.ToString(property.GetValue(this, null));
                });
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public void Process()
        {
            if (LogError)
            {
                Log.Error(this);
            }

            if (!SilentError)
            {
                throw this;
            }
        }
    }
}
