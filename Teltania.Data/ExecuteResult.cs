/*
 * Wraps whatever a query returned and offers it as a list, a sorted list or one object.
 */
using System;
using System.Collections;
using Teltania.Application.Sort;
using Teltania.Collections;
using IList = System.Collections.IList;

namespace Teltania.Data
{
	public class ExecuteResult
	{
		#region Fields

		private object mData;
		#endregion 
		#region Properties

		public object Data
		{
			get
			{
				return mData;
			}
			set
			{
				mData = value;
			}
		}
		#endregion 

		/// <summary>
		/// A stored IList is returned itself, not a copy. Null gives a new empty list and any other
		/// value a new one-item list, built again on each read.
		/// </summary>
		public IList AsList
		{
			get
			{
				IList ret = null;
				if(mData == null)
				{
					ret = new Teltania.Collections.ArrayList();
				}
				else if(mData is IList)
				{
					ret = (IList)mData;
				}
				else
				{
					ret = new Teltania.Collections.ArrayList();
					ret.Add(mData);
				}
				return ret;
			}
		}

		public IList AsSortedList(params string[] fields)
		{
			return AsSortedList(SortDirection.Ascending, fields);
		}

		public IList AsSortedList(SortDirection direction, params string[] fields)
		{
			// Sorting happens in place, so when Data holds a list, that same list is reordered; a
			// wrapped single object is sorted in a fresh list.
			IList ret = AsList;
			if(ret.Count > 0)
			{
				// Teltania's own ArrayList sorts itself; any other IList is sorted through a Sorter
				// with one direction entry per field.
				if(ret is Teltania.Collections.ArrayList)
				{
					Teltania.Collections.ArrayList arrRet = (Teltania.Collections.ArrayList)ret;
					arrRet.Sort(direction, fields);
				}
				else
				{
					Sorter sorter = new Sorter();
					for(int i = 0; i < fields.Length; i++)
					{
						sorter.SetDirection(fields[i], direction);
					}
					sorter.Sort(ret);
				}
			}
			return ret;
		}

		public object AsSingleObject
		{
			get
			{
				// Gives the first item of a list, null for an empty list or no data, and a
				// non-list value unchanged.
				object ret = null;
				if(mData != null)
				{
					if(mData is IList)
					{
						IList iret = (IList)mData;
						if(iret.Count > 0)
						{
							ret = iret[0];
						}
					}
					else
					{
						ret = mData;
					}
				}
				return ret;
			}
		}

		public ExecuteResult()
		{
		}

		public ExecuteResult(object data)
		{
			mData = data;
		}
	}
}
