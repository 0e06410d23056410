/*
 * Exception describing a type mismatch: the target that received a value, the type it expected and
 * the type it got. Its message templates, in English and Vietnamese, use placeholders named after
 * those three properties.
 */
namespace Teltania.Net
{
    using System;
    using System.Net.Sockets;
    using Teltania;
    using Teltania.Exceptions;
    using TS = Teltania.Exceptions.TextDescriptionAttribute;

    #region 1. Cac loi su dung sai cua doi tuong, framework, thu vien, tang giao tiep, ung dung.
    /// @heading Kiểu dữ liệu gây lỗi
    // 1. Cac loi su dung sai doi tuong
    [TS(Text="{Target} expects type of {ExpectedType}, but type {ActualType} was given")]
    [TS(Text="{Target} cần dùng kiểu {ExpectedType}, nhưng lại bị đưa kiểu {ActualType}", LanguageId = "vn")]
    public class UnexpectedTypeException : ExceptionBase
    {
        private object _target;
        private Type _expectedType;
        private Type _actualType;

        /// <summary>
        /// Both constructors leave Target, ExpectedType and ActualType null, so set them afterwards
        /// or use Publish.
        /// </summary>
        public UnexpectedTypeException()
            : base() { }

        public UnexpectedTypeException(Exception innerException)
            : base(innerException) { }

        public object Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public Type ExpectedType
        {
            get { return _expectedType; }
            set { _expectedType = value; }
        }

        public Type ActualType
        {
            get { return _actualType; }
            set { _actualType = value; }
        }

        /// <summary>
        /// Builds the exception, fills all three properties and passes it to the base's Process
        /// rather than throwing it here.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public static void Publish(object target, Type expectedType, Type actualType)
        {
            UnexpectedTypeException error = new UnexpectedTypeException();
            error.Target = target;
            error.ExpectedType = expectedType;
            error.ActualType = actualType;
            error.Process();
        }
    }
    #endregion
}
