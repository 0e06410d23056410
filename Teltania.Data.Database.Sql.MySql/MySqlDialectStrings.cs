using Teltania.Data;
using Teltania.Data.Database.Sql;
using Teltania.Data.Database.Sql.Dialect;

namespace Teltania.Data.Database.Sql.MySql
{
    /// <summary>
    /// MySqlDialectStrings is a SqlDialectStrings implementation for
    /// MySql.
    /// </summary>
    public class MySqlDialectStrings : SqlDialectStrings
    {
        public MySqlDialectStrings() 
		{
			// Backticks quote table and column names, letting reserved words be used as names.
			this.ItemStart = "`";
			this.ItemEnd = "`";
			this.Identity = " auto_increment ";
			// Parameter placeholders are written as "?name", matching the names the database class
			// builds.
			this.ParameterStart = "?";
		}
    }
}
