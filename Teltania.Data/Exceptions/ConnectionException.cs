/*
 * Exception for a failed database connection, messaged in Vietnamese or English. Publish logs it
 * when LogError is set and throws it unless SilentError is set.
 */
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class ConnectionException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Lỗi kết nối tới cơ sở dữ liệu";
			}
			else
			{
				message = "Cannot connect to database";
			}
			return message;
		}

        

		[DebuggerHidden]
        public static void Publish()
		{
            ConnectionException e = new ConnectionException();
			// Unqualified LogError and SilentError resolve to the static fields on
			// DataExceptionBase.
			if (LogError)
			{
                Log.Error(e);
			}
			if (!SilentError)
			{
				throw e;
			}
		}

        public ConnectionException()
            : base(GetMessage())
		{
		}
	}
}
