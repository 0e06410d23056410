/*
 * Exception for an invalid query. The parameterless form uses fixed Vietnamese or English text,
 * and the other form translates a message id in the data-exception group. Both Publish overloads
 * log when LogError is on and throw unless SilentError is on; otherwise they return to the caller.
 */
using System.Diagnostics;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class InvalidQueryException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Query không hợp lệ";
			}
			else
			{
				message = "Invalid query";
			}
			return message;
		}

		private static string GetMessage(string messageID)
		{
			string message;
			if (Language.Current is Vietnamese)
			{
				// The caller's id is looked up as given, with no format arguments.
				message = Language.Translation.Translate(messageID, DataExceptionConstants.GroupID, typeof(VietnameseTranslator));
			}
			else
			{
				message = Language.Translation.Translate(messageID, DataExceptionConstants.GroupID, typeof(EnglishTranslator));
			}
			return message;
        }


		[DebuggerHidden]
        public static void Publish()
		{
            InvalidQueryException e = new InvalidQueryException();
			// LogError and SilentError here are the static fields declared on DataExceptionBase.
			if (LogError)
			{
				Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

		[DebuggerHidden]
        public static void Publish(string messageID)
		{
            InvalidQueryException e = new InvalidQueryException(messageID);
			if (LogError)
			{
                Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

        public InvalidQueryException()
            : base(GetMessage())
		{
		}

        public InvalidQueryException(string messageID)
            : base(GetMessage(messageID))
		{
		}
	}
}
