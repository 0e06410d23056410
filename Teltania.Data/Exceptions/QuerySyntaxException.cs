/*
 * Exception for a query syntax error. The parameterless form uses fixed Vietnamese or English
 * text, and the messageId form translates that id in the data-exception group. Both Publish
 * overloads log when LogError is set and throw unless SilentError is set, so a silent publish
 * returns and the caller carries on.
 */
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class QuerySyntaxException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			// Checks equality with the Vietnamese singleton here, but uses a type test in the
			// messageId overload.
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Lỗi cú pháp query";
			}
			else
			{
				message = "Invalid query syntax";
			}
			return message;
		}

		private static string GetMessage(string messageId)
		{
			string message;
			if (Language.Current is Vietnamese)
			{
				// The id is translated as given, with no format arguments.
				message = Language.Translation.Translate(messageId, DataExceptionConstants.GroupID, typeof(VietnameseTranslator));
			}
			else
			{
				message = Language.Translation.Translate(messageId, DataExceptionConstants.GroupID, typeof(EnglishTranslator));
			}
			return message;
        }


		[DebuggerHidden]
        public static void Publish()
		{
            QuerySyntaxException e = new QuerySyntaxException();
			// These switches are the static fields declared on DataExceptionBase.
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
		public static void Publish(string messageId)
		{
            QuerySyntaxException e = new QuerySyntaxException(messageId);
			if (LogError)
			{
                Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

        public QuerySyntaxException()
            : base(GetMessage())
		{
		}

        public QuerySyntaxException(string messageId)
            : base(GetMessage(messageId))
		{
		}
	}
}
