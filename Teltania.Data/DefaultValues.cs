/*
 * Answers a default value for a few basic types from one shared table built on the first Get call.
 */
using System;
using System.Collections;

namespace Teltania.Data
{
	public class DefaultValues
	{
		#region Fields

		private static object SyncRoot = new object();

		private Hashtable defaultHash;

		private static DefaultValues mInstance = null;
		#endregion 

		#region Public methods
		public static object Get(Type dataType)
		{
			return Instance.GetDefault(dataType);
		}
		#endregion 

		#region Helper methods

		private object GetDefault(Type dataType)
		{
			object ret = null;
			// Any type not added in the constructor, for example long or bool, gets null.
			if(defaultHash.Contains(dataType) == true)
			{
				ret = defaultHash[dataType];
			}
			return ret;
		}
		#endregion 

		#region Singleton

		private static DefaultValues Instance
		{
			get
			{
				if(mInstance == null)
				{
					DefaultValues obj = new DefaultValues();
					lock(SyncRoot)
					{
						mInstance = obj;
					}
				}
				return mInstance;
			}
		}

		private DefaultValues()
		{
			defaultHash = new Hashtable();
			// Keys are exact types; DateTime and Guid map to the Nulls values, and each numeric
			// type maps to a boxed zero of its own type.
			defaultHash.Add(typeof(string), "");
			defaultHash.Add(typeof(DateTime), Nulls.DateTime);
			defaultHash.Add(typeof(Guid), Nulls.Guid);
			defaultHash.Add(typeof(int), 0);
			defaultHash.Add(typeof(double), 0.0);
			defaultHash.Add(typeof(decimal), (decimal)0);
			defaultHash.Add(typeof(float), (float)0.0);
		}
		#endregion 
	}
}
