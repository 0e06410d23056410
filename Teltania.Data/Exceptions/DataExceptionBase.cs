using System;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class DataExceptionBase : ExceptionBase
	{
		/// <summary>
		/// These static flags hide same-named members of the base type, and the derived exceptions'
		/// Publish methods read either these or ExceptionBase's.
		/// </summary>
		public static bool LogError = false;

		public static bool SilentError = false;

		/// <summary>
		/// Exception based
		/// </summary>
		public DataExceptionBase() : base()
		{
		}

		/// <summary>
		/// Exception based on message
		/// </summary>
		public DataExceptionBase(string message) : base(message)
		{
		}

		/// <summary>
		/// Exception based on original
		/// </summary>
		public DataExceptionBase(Exception original) : base(original.Message, original.InnerException)
		{
		}

        /// <summary>
        /// Exception based on original
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="innerError">The original error exception</param>
        public DataExceptionBase(string message, Exception innerError)
            : base(message, innerError)
        {
            
        }
	}
}
