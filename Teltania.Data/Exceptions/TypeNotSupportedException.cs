/*
 * Exception for a CLR type that has no storage mapping, raised by the dialects' type and parameter
 * lookups. Publish builds a translated message naming the type, logs it when LogError is on and
 * throws unless SilentError is on.
 */
using System;
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class TypeNotSupportedException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			if (Language.Current == Vietnamese.Instance)
			{
				message = "Kiểu này không được hỗ trợ";
			}
			else
			{
				message = "Type not supported";
			}
			return message;
		}

		private static string GetMessage(Type objectType)
		{
			string message;
			if (Language.Current is Vietnamese)
			{
				// The type is the argument of the TypeNotSupported message.
				message = Language.Translation.Translate(DataExceptionConstants.TypeNotSupported
					, DataExceptionConstants.GroupID, typeof(VietnameseTranslator)
					, objectType);
			}
			else
			{
                message = Language.Translation.Translate(DataExceptionConstants.TypeNotSupported
					, DataExceptionConstants.GroupID, typeof(EnglishTranslator)
					, objectType);
			}

			return message;
        }


		[DebuggerHidden]
        public static void Publish(Type objectType)
		{
            TypeNotSupportedException e = new TypeNotSupportedException(objectType);
			if (LogError)
			{
                Log.Error(e);
			}
			// With SilentError on, Publish returns normally and the dialect lookup yields null.
			if (!SilentError)
			{
				throw e;
			}
		}

        public TypeNotSupportedException()
            : base(GetMessage())
		{
		}

        public TypeNotSupportedException(Type objectType)
            : base(GetMessage(objectType))
		{
		}
	}
}
