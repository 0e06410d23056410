using System;

namespace Teltania
{
	/// <summary>
	/// The values that stand for "no value" in types that cannot be null.
	/// </summary>
	public static class Nulls
	{
		public static readonly System.DateTime DateTime = System.DateTime.MinValue;

		public static readonly System.Guid Guid = System.Guid.Empty;

		public static bool IsNullOrEmpty(object value)
		{
			return value == null || value is DBNull
				|| (value is string && ((string)value).Length == 0)
				|| (value is System.DateTime && (System.DateTime)value == DateTime)
				|| (value is System.Guid && (System.Guid)value == Guid);
		}
	}
}
