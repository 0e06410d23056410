namespace Teltania.Data.Persistence
{
	/// <summary>
	/// Summary description for IPersistentCollection.
	/// </summary>
	public interface IPersistentCollection
	{
		/// <summary>
		/// Lets a collection report changes and save or restore its state for rollback.
		/// </summary>
		bool IsModified{get;}
	
		object SaveState();
		void LoadState(object state);
	}
}
