/*
 * Holds the SQL keyword and punctuation fragments a dialect uses to build statements, as public
 * mutable fields with SQL Server defaults. Keyword fragments carry their own leading or trailing
 * spaces so they can be concatenated directly.
 */
namespace Teltania.Data.Database.Sql.Dialect
{
	/// <summary>
	/// Summary description for SqlDialectStrings.
	/// </summary>
	public class SqlDialectStrings
	{
		
		/// <summary>
		/// Brackets quote table and column names.
		/// </summary>
		public string ItemStart = "[";
		public string ItemEnd = "]";
		public string GroupStart = "(";
		public string GroupEnd = ")";

		public string ItemSeparator = ", ";
		public string CommandEnd = ";";
		/// <summary>
		/// Batch separator; AccessDialect sets it to empty.
		/// </summary>
		public string Execute = "GO";
        
		public string ParameterStart = "@";
		public string ParameterHolder = "?";

        /// <summary>
        /// The leading space lets it follow a column type directly.
        /// </summary>
        public string Required = " not null";

		public string CreateTable = "CREATE TABLE ";
		public string DeleteTable= "DROP TABLE ";
		public string InsertRecord = "INSERT INTO ";
        public string UpdateRecord = "UPDATE ";
        public string SetValue = " SET ";
		public string DeleteRecord = "DELETE FROM ";

        public string SelectRecord = "SELECT ";
        public string FromTable = " FROM ";
		public string Condition = " WHERE ";
        public string Values = " VALUES ";
        public string PrimaryKey = " PRIMARY KEY ";
        public string Distinct = " DISTINCT ";
        public string Descending = " desc ";
        public string Ascending = " asc ";
        public string OrderBy = " ORDER BY ";

		//Conditions
		public string Equal = " = ";
		public string Greater = " > ";
		public string GreaterOrEqual = " >= ";
		public string Less = " < ";
		public string LessOrEqual = " <= ";
		public string NotEqual = " <> ";

		public string And = " AND ";
		public string Or = " OR ";
		public string Not = " NOT ";

        public string Identity = " Identity ";
    }
}
