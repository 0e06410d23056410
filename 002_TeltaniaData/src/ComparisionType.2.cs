namespace Teltania.Data
{
	/// <summary>
	/// Summary description for ComparisionType.
	/// </summary>
	public enum ComparisionType
	{
		/// <summary>
		/// Comparison operators for query conditions, including uniqueness and non-empty checks.
		/// </summary>
		Equal,
		NotEqual,
		Greater,
		GreaterOrEqual,
		Less,
		LessOrEqual,
		Unique,
		NotEmpty
	}
}
