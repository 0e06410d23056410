/*
 * Exception for a value that cannot be serialized, messaged in Vietnamese or English according to
 * the current language. Publish wraps any object, logs the exception if logging is on and throws
 * it unless silent mode is on. In silent mode it returns to the caller.
 */
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class CanNotSerializableException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Không serializable được";
			}
			else
			{
				message = "Can not serializable";
			}
			return message;
		}

		private static string GetMessage(object value)
		{
			string message;
			// Any instance of Vietnamese, not only the singleton, selects Vietnamese text here.
			if (Language.Current is Vietnamese)
			{
				// The object itself is passed to Translate as the message argument.
				message = Language.Translation.Translate(DataExceptionConstants.TypeNotSupported
					, DataExceptionConstants.GroupID, typeof(VietnameseTranslator)
					, value);
			}
			else
			{
				message = Language.Translation.Translate(DataExceptionConstants.TypeNotSupported
					, DataExceptionConstants.GroupID, typeof(EnglishTranslator)
					, value);
			}
			return message;
        }


		[DebuggerHidden]
        public static void Publish(object value)
		{
            CanNotSerializableException e = new CanNotSerializableException(value);
			// Uses the ExceptionBase switches, not the ones declared on DataExceptionBase.
			if (ExceptionBase.LogError)
			{
				Log.Error(e);
			}
			if (!ExceptionBase.SilentError)
			{
				throw e;
			}
		}

        public CanNotSerializableException()
            : base(GetMessage())
		{
		}

        public CanNotSerializableException(object value)
            : base(GetMessage(value))
		{
		}
	}
}
