/*
 * Exception for a missing attribute, with its message in Vietnamese or English according to the
 * current language. Publish builds one for a type and an attribute name, logs it if enabled and
 * throws it unless errors are silent. Callers must therefore handle Publish returning normally.
 */
using System;
using System.Diagnostics;
using Teltania.Application;
using Teltania.Application.Language;
using Teltania.Application.Language.English;
using Teltania.Application.Language.Vietnamese;

namespace Teltania.Data.Exceptions
{
	public class AttributeNotFoundException : DataExceptionBase
	{
        private static string GetMessage()
		{
			string message;
			// Only the Vietnamese singleton gets Vietnamese text; any other language gets English.
			if (Language.Current == Vietnamese.Instance)
			{
                message = "Không tìm thấy attribute";
			}
			else
			{
				message = "Attribute not found";
			}
			return message;
		}

		private static string GetMessage(Type objectType, string attribute)
		{
            // The translator type picks the language of the AttributeNotFound text, and the type
            // and attribute are passed as its arguments.
            Type translator = (Language.Current == Vietnamese.Instance) ? typeof(VietnameseTranslator) : typeof(EnglishTranslator);
            return Language.Translation.Translate(DataExceptionConstants.AttributeNotFound
				, DataExceptionConstants.GroupID, translator
				, objectType, attribute);
        }


		[DebuggerHidden]
		public static void Publish(Type objectType, string attribute)
		{
            AttributeNotFoundException e = new AttributeNotFoundException(objectType, attribute);
			// The switches are read through ExceptionBase, not through the same-named fields
			// declared on DataExceptionBase.
			if (ExceptionBase.LogError)
			{
                Log.Error(e);
			}
			if (!ExceptionBase.SilentError)
			{
				throw e;
			}
		}

        public AttributeNotFoundException() : base (GetMessage())
		{
		}

        public AttributeNotFoundException(Type objectType, string attribute) : base (GetMessage(objectType, attribute))
		{
		}
	}
}
