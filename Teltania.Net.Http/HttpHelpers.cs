using System;
using System.Globalization;
using System.Text;

namespace Teltania.Net.Http
{
	public static class EnumHelper
	{
		public static string[] GetNames(Type enumType)
		{
			return Enum.GetNames(enumType);
		}
	}

	public static class StringExtensions
	{
		/// <summary>
		/// Splits a name into words at its capitals: "NotFound" gives "Not Found", and a run of
		/// capitals stays one word ("URITooLong" gives "URI Too Long").
		/// </summary>
		public static string SeparateAndPadWords(this string value)
		{
			StringBuilder words = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (i > 0 && char.IsUpper(c) && (char.IsLower(value[i - 1]) || (i + 1 < value.Length && char.IsLower(value[i + 1]) && char.IsUpper(value[i - 1]))))
					words.Append(' ');
				words.Append(c);
			}
			return words.ToString().Trim();
		}

		public static T Parse<T>(this string value)
		{
			return (T)Enum.Parse(typeof(T), value);
		}
	}

	public static class DateTimeExtensions
	{
		/// <summary>
		/// The RFC 1123 form HTTP dates use, in UTC ("Sun, 13 Dec 2026 16:20:36 GMT").
		/// </summary>
		public static string ToRfc822String(this DateTime value)
		{
			return value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
		}
	}

	public static class UrlEscape
	{
		/// <summary>
		/// Escapes everything but unreserved characters and the '/' between path segments.
		/// </summary>
		public static string Encode(string value)
		{
			return Uri.EscapeDataString(value).Replace("%2F", "/");
		}

		public static string Decode(string value)
		{
			return Uri.UnescapeDataString(value);
		}
	}

	/// <summary>
	/// Splits a URL path into its non-empty segments.
	/// </summary>
	public class UrlParser
	{
		private System.Collections.Generic.List<string> mParts = new System.Collections.Generic.List<string>();

		public System.Collections.Generic.List<string> Parts
		{
			get { return mParts; }
		}

		public void Parse(string url)
		{
			mParts.Clear();
			mParts.AddRange(url.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
