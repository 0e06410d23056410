namespace Teltania.Data
{
	/// <summary>
	/// Summary description for Transaction.
	/// </summary>
	public class Transaction
	{
		/// <summary>
		/// Assigning a collection makes this transaction its parent; reassigning the same instance
		/// does nothing.
		/// </summary>
		public Teltania.Data.Query.QueryCollection Commands
		{
			get { return mCommands; }
			// A null collection is accepted and leaves no parent to set.
			set
			{
				if (value != mCommands)
				{
					mCommands = value;
					if (mCommands != null) {mCommands.Parent = this;}
				}
			}
		}
	
		public object Context
		{
			get {return mContext; }
			set { mContext = value; }
		}

		private Teltania.Data.Query.QueryCollection mCommands = new Teltania.Data.Query.QueryCollection();

		public Transaction()
		{
			// The first collection is not assigned through the setter, so it gets its parent here.
			mCommands.Parent = this;
		}
		private object mContext = null;
	}
}
