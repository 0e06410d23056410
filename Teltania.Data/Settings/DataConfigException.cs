/*
 * Turns three missing-setting cases in the data configuration into localized DataConfigException
 * messages: no connection, no type, and no database of a given name. Each Publish method picks the
 * message from the section name and Language.Current at call time, and builds one exception. It
 * logs that exception through Teltania.Log when LogError is set and throws it unless SilentError
 * is set; this class reads both flags but does not declare them. Because a silent Publish returns
 * normally, code after the call runs even when the setting is missing.
 */
using System;
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.Vietnamese;
using Teltania.Data.Query;
using Teltania.Data.Exceptions;
using Teltania.Exceptions;

namespace Teltania.Data.Settings
{
	/// <summary>
	/// Configuration error. The Publish methods build a localized message, log it when LogError is
	/// set, and throw only when SilentError is off.
	/// </summary>
	public class DataConfigException : ExceptionBase
	{
        /// <summary>
        /// Base gets an empty message.
        /// </summary>
        public DataConfigException() : base("") 
        {
        }

        /// <summary>
        /// The Publish methods create the exception through this constructor, passing the localized
        /// text.
        /// </summary>
        public DataConfigException(string message) 
            : base(message) 
        {
        }

        /// <summary>
        /// Both branches return the same one-space string.
        /// </summary>
        private static string GetMessage() 
        {
            string message = "";
            // The Vietnamese text is chosen by reference equality with its singleton; any other
            // language gets English.
            if ( Language.Current == Vietnamese.Instance ) 
            {
                message = " ";
            }
            else 
            {
                message = " ";
            }
            return message;
        }

        /// <summary>
        /// Used when the section name is empty; String.Format with no arguments returns the text as
        /// written.
        /// </summary>
        private static String GetNoConnectionMessage() {
            String message = "";
            if (Language.Current == Vietnamese.Instance)
            {
                message = String.Format(
                    "Tập tin cấu hình cơ sở dữ liệu không chỉ rõ <Connection>"
                    );
            }
            else
            {
                message = String.Format(
                    "Data configuration file does not specify <Connection> "
                    );
            }
            return message;
        }
        /// <summary>
        /// {0} takes the section name as given. Example: PublishNoConnection("Main") with English
        /// selected gives "Data configuration file does not specify &lt;Connection&gt; for database
        /// [Main]".
        /// </summary>
        private static String GetNoConnectionMessage(String sectionName) 
        {
            String message = "";
            if (Language.Current == Vietnamese.Instance)
            {
                message = String.Format(
                    "Tập tin cấu hình cơ sở dữ liệu không chỉ rõ <Connection> cho database [{0}]",
                    sectionName
                    );
            }
            else
            {
                message = String.Format(
                    "Data configuration file does not specify <Connection> for database [{0}]",
                    sectionName
                    );
            }
            return message;
        }

        /// <summary>
        /// Same pattern as the connection messages, for a missing &lt;Type&gt; element.
        /// </summary>
        private static String GetNoTypeMessage()
        {
            String message = "";
            if (Language.Current == Vietnamese.Instance)
            {
                message = String.Format(
                    "Tập tin cấu hình cơ sở dữ liệu không chỉ rõ <Type>"
                    );
            }
            else
            {
                message = String.Format(
                    "Data configuration file does not specify <Type> "
                    );
            }
            return message;
        }
        private static String GetNoTypeMessage(String sectionName)
        {
            String message = "";
            if (Language.Current == Vietnamese.Instance)
            {
                message = String.Format(
                    "Tập tin cấu hình cơ sở dữ liệu không chỉ rõ <Type> cho database [{0}]",
                    sectionName
                    );
            }
            else
            {
                message = String.Format(
                    "Data configuration file does not specify <Type> for database [{0}]",
                    sectionName
                    );
            }
            return message;
        }

        /// <summary>
        /// Example: the name "Main" with a non-Vietnamese language gives "Data configuration file
        /// does not specify any database with name [Main]".
        /// </summary>
        private static String GetNoDatabaseMessage(String sectionName) 
        {
            String message = "";
            if (Language.Current == Vietnamese.Instance)
            {
                message = String.Format(
                    "Tập tin cấu hình cơ sở dữ liệu không có database nào có tên [{0}]",
                    sectionName
                    );
            }
            else
            {
                message = String.Format(
                    "Data configuration file does not specify any database with name [{0}]",
                    sectionName
                    );
            }
            return message;
        }

        /// <summary>
        /// DebuggerHidden keeps the debugger from stepping into or stopping inside this method, so
        /// the throw is seen from the caller.
        /// </summary>
        [DebuggerHidden]
        public static void PublishNoConnection(string sectionName) 
        {
            string message = "";
            // An empty section name picks the message that names no database; null does not match
            // "" and takes the named form.
            if (sectionName == "") 
            {
                message = GetNoConnectionMessage();
            }
            else 
            {
                message = GetNoConnectionMessage(sectionName);
            }

            // The same exception object is logged and thrown, so the log and the caught exception
            // carry the same message. It is built even when the flags mean it is neither logged
            // nor thrown.
            DataConfigException exception = new DataConfigException(message);
            // Logging runs before the SilentError check, so a thrown exception has already been
            // logged once. With LogError off and SilentError on, the call has no visible effect.
            if (LogError) 
            {
                Teltania.Log.Error(exception);
            }
            // With SilentError set, this returns normally and callers go on with their current
            // state.
            if (!(SilentError)) 
            {	
                throw exception;
            }
        }
        /// <summary>
        /// Example: PublishNoType("Main") with English selected, when not silent, throws a
        /// DataConfigException reading "Data configuration file does not specify &lt;Type&gt; for
        /// database [Main]".
        /// </summary>
        [DebuggerHidden]
        public static void PublishNoType(string sectionName) 
        {
            string message = "";
            if (sectionName == "") 
            {
                message = GetNoTypeMessage();
            }
            else 
            {
                message = GetNoTypeMessage(sectionName);
            }

            DataConfigException exception = new DataConfigException(message);
            if (LogError) 
            {
                Teltania.Log.Error(exception);
            }
            if (!(SilentError)) 
            {	
                throw exception;
            }
        }
        [DebuggerHidden]
        public static void PublishNoDatabase(string sectionName) 
        {
            // A null name also shows as "[]", since String.Format writes a null argument as empty
            // text.
            string message = "";
            // Always uses the named form, so an empty name shows as "[]".
            message = GetNoDatabaseMessage(sectionName);

            DataConfigException exception = new DataConfigException(message);
            if (LogError) 
            {
                Teltania.Log.Error(exception);
            }
            if (!(SilentError)) 
            {	
                throw exception;
            }
        }
	}
}
