/*
 * Exception for a value that cannot be deserialized, with Vietnamese or English text according to
 * the current language. Publish creates it from a value string, logs it when LogError is set and
 * throws it unless SilentError is set. When errors are silent, code after Publish still runs.
 */
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class CanNotDeserializableException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			// Compares with the Vietnamese instance by reference, whereas GetMessage(string) tests
			// the type with is.
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Không Deserializable được";
			}
			else
			{
				message = "Can not Deserializable";
			}
			return message;
		}

		private static string GetMessage(string value)
		{
			string message;
			if (Language.Current is Vietnamese)
			{
				// The value string is handed to the translator as the message argument.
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
        public static void Publish(string value)
		{
            CanNotDeserializableException e = new CanNotDeserializableException(value);
			// Reads the switches through ExceptionBase rather than through the DataExceptionBase
			// fields of the same name.
			if (ExceptionBase.LogError)
			{
				Log.Error(e);
			}
			if (!ExceptionBase.SilentError)
			{
				throw e;
			}
		}

        public CanNotDeserializableException()
            : base(GetMessage())
		{
		}

        public CanNotDeserializableException(string value)
            : base(GetMessage(value))
		{
		}
	}
}
