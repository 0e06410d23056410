/*
 * Sorts a list by several named members in priority order. SetDirection records each name once, in
 * first-seen order, and Compare walks the names until one of them orders the two items, negating
 * the result for descending members. Values are read by reflection, trying a public instance
 * property before a field, case-insensitively. A null item or a missing member reads as null.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Teltania.Application.Sort
{
	public enum SortDirection
	{
		Ascending,
		Descending
	}

	/// <summary>
	/// Sorts a list of objects by the values of their fields or properties, in the order the
	/// fields were given.
	/// </summary>
	public class Sorter : IComparer
	{
		private ArrayList mFields = new ArrayList();
		private Hashtable mDirections = new Hashtable();

		public void SetDirection(string field, SortDirection direction)
		{
			// Setting a direction again for a known field changes only its direction; it keeps its
			// original priority.
			if (mDirections.Contains(field) == false)
			{
				mFields.Add(field);
			}
			mDirections[field] = direction;
		}

		public void Sort(IList list)
		{
			object[] items = new object[list.Count];
			list.CopyTo(items, 0);
			// Sorting a copy and writing it back lets any IList be ordered through Array.Sort with
			// this comparer.
			Array.Sort(items, this);
			for (int i = 0; i < items.Length; i++)
			{
				list[i] = items[i];
			}
		}

		public int Compare(object x, object y)
		{
			int result = 0;
			// The loop stops at the first field that tells the items apart. With no fields, every
			// pair compares equal.
			for (int i = 0; i < mFields.Count && result == 0; i++)
			{
				string field = (string)mFields[i];
				// Comparer.Default treats null as less than any value, so items without the member
				// come first when ascending. Values that are not IComparable make it throw.
				result = Comparer.Default.Compare(GetValue(x, field), GetValue(y, field));
				if ((SortDirection)mDirections[field] == SortDirection.Descending)
				{
					result = -result;
				}
			}
			return result;
		}

		private static object GetValue(object value, string field)
		{
			object result = null;
			if (value != null)
			{
				BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
				PropertyInfo p = value.GetType().GetProperty(field, flags);
				if (p != null)
				{
					result = p.GetValue(value, null);
				}
				else
				{
					FieldInfo f = value.GetType().GetField(field, flags);
					if (f != null)
					{
						result = f.GetValue(value);
					}
				}
			}
			return result;
		}
	}
}
