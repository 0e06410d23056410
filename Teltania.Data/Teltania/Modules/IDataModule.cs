namespace Teltania.Modules
{
	/// <summary>
	/// A module supplies its own types to a shared database before use.
	/// </summary>
	public interface IDataModule
	{
		Teltania.Data.IDatabase Database
		{
			get;
			set;
		}

		/// <summary>
		/// Registers the data types that the current package can persist to datastore using a generic data mapper.
		/// </summary>
		void RegisterTypes();
	}
}
