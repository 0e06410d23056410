namespace Teltania.Data
{
	/// <summary>
	/// Summary description for CombinationType.
	/// </summary>
	public enum CombinationType
	{
		/// <summary>
		/// Tells whether conditions are joined so that all must hold or any may hold.
		/// </summary>
		And,
		Or
	}
}
