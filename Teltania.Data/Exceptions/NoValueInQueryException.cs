/*
 * Exception for a query with no value, whose message is always translated from the NoValueInQuery
 * id with the Vietnamese or English translator. Publish logs it when LogError is on and throws it
 * unless SilentError is on.
 */
using System.Diagnostics;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class NoValueInQueryException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			// Even the parameterless message comes from the translator here, not from fixed text.
			if (Language.Current is Vietnamese)
			{
				message = Language.Translation.Translate(DataExceptionConstants.NoValueInQuery
					, DataExceptionConstants.GroupID, typeof(VietnameseTranslator));
            }
            else
            {
                message = Language.Translation.Translate(DataExceptionConstants.NoValueInQuery
                    , DataExceptionConstants.GroupID, typeof(EnglishTranslator));
            }
            return message;
        }

		[DebuggerHidden]
        public static void Publish()
		{
            NoValueInQueryException e = new NoValueInQueryException();
			if (LogError)
			{
				Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

        public NoValueInQueryException()
            : base(GetMessage())
		{
		}
	}
}
