using Teltania.IO;
using Teltania.Exceptions;

namespace Teltania.Data.Settings
{	
	/// <summary>
	/// Process-wide switches held by one lazily created instance; every static property reads and
	/// writes that instance.
	/// </summary>
	public class DataTierSettings
	{
		#region Static Properties

		public static bool AutoPublishError
		{
			get { return Instance.mAutoPublishError; }
			set { Instance.mAutoPublishError = value; }
		}

		public static bool SilentError
		{
			get { return Instance.mSilentError; }
			set { Instance.mSilentError = value; }
		}

		public static bool LogCommand
		{
			get { return Instance.mLogCommand; }
			set { Instance.mLogCommand = value; }
		}

		#endregion

		#region Private Bits

		/// <summary>
		/// Errors are published automatically unless a caller turns this off.
		/// </summary>
		private bool mAutoPublishError = true;
		private bool mSilentError = false;
		private bool mLogCommand = false;



		private static object SyncRoot = new object();
		private static DataTierSettings mInstance = null;

		private static DataTierSettings Instance
		{
			get
			{
				// The null check is repeated inside the lock, so only the first instance built is
				// kept and a switch set on it is not lost.
				if (mInstance == null)
				{
					DataTierSettings instance = new DataTierSettings();
					
					lock (SyncRoot)
					{
						if (mInstance == null)
							mInstance = instance;
					}
				}

				return mInstance;
			}
		}


		private DataTierSettings ()
		{

		}
		#endregion
    }
}
