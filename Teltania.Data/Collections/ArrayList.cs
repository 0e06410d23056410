using System;
using Teltania.Application.Sort;

namespace Teltania.Collections
{
	/// <summary>
	/// A list that knows the type of its items and sorts itself by their fields.
	/// </summary>
	public class ArrayList : System.Collections.ArrayList
	{
		private Type mItemType;

		public Type ItemType
		{
			get { return mItemType; }
			set { mItemType = value; }
		}

		public void Sort(SortDirection direction, params string[] fields)
		{
			Sorter sorter = new Sorter();
			for (int i = 0; i < fields.Length; i++)
			{
				sorter.SetDirection(fields[i], direction);
			}
			sorter.Sort(this);
		}
	}

	public abstract class CollectionBase : System.Collections.CollectionBase
	{
	}
}
