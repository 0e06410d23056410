namespace Teltania.Data.Query
{
	/// <summary>
	/// Summary description for SelectType.
	/// </summary>
	public enum SelectType
	{
		/// <summary>
		/// Normal returns rows; the others apply distinct or an aggregate.
		/// </summary>
		Normal,
		Distinct,
		Sum,
		Avg,
		Min,
		Max,
	}
}
