/*
 * Exception raised when an entity type has no identifier attribute. Publish builds it with a
 * translated message naming the type, logs it when LogError is on and throws it unless SilentError
 * is on. In silent mode, callers such as the insert overrides continue past the call.
 */
using System;
using System.Diagnostics;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class NoIdentifierException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			// A type test, so any Vietnamese instance selects Vietnamese text.
			if (Language.Current is Vietnamese)
			{
                message = "Không có identifier";
			}
			else
			{
                message = "No identifier";
			}
			return message;
		}

		private static string GetMessage(Type objectType)
		{
			string message;
			if (Language.Current is Vietnamese)
			{
				// The type is passed as the argument of the NoIdentifier message.
				message = Language.Translation.Translate(DataExceptionConstants.NoIdentifier
					, DataExceptionConstants.GroupID, typeof(VietnameseTranslator)
					, objectType);
			}
			else
			{
				message = Language.Translation.Translate(DataExceptionConstants.NoIdentifier
					, DataExceptionConstants.GroupID, typeof(EnglishTranslator)
					, objectType);
			}
			return message;
        }


		[DebuggerHidden]
		public static void Publish(Type objectType)
		{
            NoIdentifierException e = new NoIdentifierException(objectType);
			if (LogError)
			{
                Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

        public NoIdentifierException()
            : base(GetMessage())
		{
		}

        public NoIdentifierException(Type objectType)
            : base(GetMessage(objectType))
		{
		}
	}
}
