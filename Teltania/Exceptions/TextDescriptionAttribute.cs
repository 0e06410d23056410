using System;

namespace Teltania.Exceptions
{
    /// <summary>
    /// The message text of an exception class in one language. {Name} stands for the value of the
    /// exception's property Name; a null LanguageId marks the default (English) text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class TextDescriptionAttribute : Attribute
    {
        public string Text { get; set; }
        public string LanguageId { get; set; }
    }
}
