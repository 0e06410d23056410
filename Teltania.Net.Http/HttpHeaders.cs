using System;
using System.Collections.Generic;

using Teltania.IO;

namespace Teltania.Net.Http
{
	/// <summary>
	/// Header values by name; names match whatever their case, and a missing name gives null.
	/// </summary>
	public class HttpHeaders
	{
		private Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string this[string name]
		{
			get
			{
				string value;
				return mValues.TryGetValue(name, out value) ? value : null;
			}
			set
			{
				mValues[name] = value;
			}
		}

		public bool ContainsKey(string name)
		{
			return mValues.ContainsKey(name);
		}

		/// <summary>
		/// Writes one "Name: value" line per header that has a value.
		/// </summary>
		public void Serialize(IContextWriter writer)
		{
			foreach (KeyValuePair<string, string> header in mValues)
			{
				if (header.Value != null)
					writer.WriteLine(header.Key + ": " + header.Value);
			}
		}
	}
}
