namespace Teltania.Data.Query
{
	/// <summary>
	/// Summary description for IQueryProcessor.
	/// </summary>
	public interface IQueryProcessor
	{
		/// <summary>
		/// Single entry point through which every query kind runs.
		/// </summary>
		ExecuteResult Execute(QueryBase command);
	}
}
