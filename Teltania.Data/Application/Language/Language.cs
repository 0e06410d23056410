/*
 * Keeps the display language as a static setting that starts as the English instance, plus one
 * shared Translation. Translation creates each translator type the first time it is asked for,
 * stores it in a Hashtable keyed by that Type, and reuses it for every later lookup.
 */
using System;
using System.Collections;

namespace Teltania.Application.Language
{
	/// <summary>
	/// The language messages are shown in; each language is a single instance.
	/// </summary>
	public abstract class Language
	{
		private static Language mCurrent = English.English.Instance;
		private static Translation mTranslation = new Translation();

		public static Language Current
		{
			get { return mCurrent; }
			set { mCurrent = value; }
		}

		public static Translation Translation
		{
			get { return mTranslation; }
		}
	}

	/// <summary>
	/// Looks a message key up through a translator, created once per translator type.
	/// </summary>
	public class Translation
	{
		private Hashtable mTranslators = new Hashtable();

		public string Translate(string msgKey, string groupId, Type translatorType, params object[] args)
		{
			// The Hashtable indexer returns null for an unknown key, and that null is what
			// triggers creation. The cast throws if the stored or created object does not
			// implement ITranslator.
			ITranslator translator = (ITranslator)mTranslators[translatorType];
			if (translator == null)
			{
				// Activator.CreateInstance needs a public parameterless constructor on
				// translatorType.
				translator = (ITranslator)Activator.CreateInstance(translatorType);
				// From here on, every call with this type goes to the same translator instance.
				mTranslators[translatorType] = translator;
			}
			return translator.Translate(msgKey, args);
		}
	}
}

namespace Teltania.Application.Language.English
{
	public class English : Teltania.Application.Language.Language
	{
		private static English mInstance = new English();

		public static English Instance
		{
			get { return mInstance; }
		}
	}
}

namespace Teltania.Application.Language.Vietnamese
{
	public class Vietnamese : Teltania.Application.Language.Language
	{
		private static Vietnamese mInstance = new Vietnamese();

		public static Vietnamese Instance
		{
			get { return mInstance; }
		}
	}
}
