using System;
using System.Data;
using System.Collections;

using MySql.Data.MySqlClient;

using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Database.Sql.Dialect;


namespace Teltania.Data.Database.Sql.MySql
{
    /// <summary>
    /// SQL dialect for MySql.
    /// </summary>
    public class MySqlDialect : AbstractDialect
    {
        public MySqlDialect()
        {
            mSqlStrings = new MySqlDialectStrings();
        }

        /// <summary>
        /// Creates a database connection.
        /// </summary>
        /// <returns>IDbConnection object.</returns>
        public override IDbConnection CreateConnection()
        {
            return new MySqlConnection();
        }

        /// <summary>
        /// Creates a database command.
        /// </summary>
        /// <returns>IDbCommand object.</returns>
        public override IDbCommand CreateCommand()
        {
            return new MySqlCommand();
        }

        /// <summary>
        /// Creates a SQL type parameter.
        /// </summary>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="valueType">The type of item.</param>
        /// <returns>A SQL parameter.</returns>
        public override IDataParameter CreateParameter(string paramName, Type valueType)
        {
            MySqlParameter param = null;
            Hashtable typeMap = this.TypeMap;

            // validate to see if the type is on the list
            if (valueType.IsEnum)
            {
                // Enums are bound as their integer value rather than through the Enum entry in the
                // type map.
                param = new MySqlParameter(paramName, MySqlDbType.Int32);
            }
            else if (typeMap.Contains(valueType))
            {
                // Lookup is by exact type, so subclasses and nullable wrappers of mapped types do
                // not match here.
                param = new MySqlParameter(paramName, (MySqlDbType)typeMap[valueType]);
            }
            else if(!valueType.IsPrimitive && valueType.IsClass)
            {
                // Unmapped reference types fall back to long text; unmapped value types such as
                // char or uint are rejected.
                param = new MySqlParameter(paramName, MySqlDbType.LongText);
            }
            else
            {
                TypeNotSupportedException.Publish(valueType);
            }
			// After an unsupported type is reported this returns null if the report does not
			// throw.
			return param;
        }
		

		/// <summary>
		/// Returns the MySqlDbType for fixed length strings, used with Id.
		/// </summary>
		/// <returns></returns>
		protected override object GetFixedLengthStringType()
		{
			return MySqlDbType.VarChar;
		}

		/// <summary>
		/// Returns a string identifying the SqlDbType for fixed length strings, used for sql statement creation.
		/// </summary>
		/// <returns></returns>
		protected override string GetFixedLengthStringTypeAsString()
		{
			return "varchar";
		}


		/// <summary>
		/// Sets the mappings for domain types (eg System.Int32) to the native types of MySql (eg Int32).
		/// </summary>
		/// <param name="typeMap"></param>
		/// <param name="stringMap"></param>
        protected override void MapTypes(Hashtable typeMap, Hashtable stringMap)
        {
			typeMap.Add(typeof(DateTime), MySqlDbType.DateTime);
			// Guids are stored as 36-character text, so they travel as strings and can be keys.
			typeMap.Add(typeof(Guid), MySqlDbType.VarChar);
			typeMap.Add(typeof(int), MySqlDbType.Int32);
			typeMap.Add(typeof(long), MySqlDbType.Int64);
			typeMap.Add(typeof(short), MySqlDbType.Int16);
			typeMap.Add(typeof(decimal), MySqlDbType.Decimal);
			typeMap.Add(typeof(double), MySqlDbType.Double);
			typeMap.Add(typeof(string), MySqlDbType.Text);
			typeMap.Add(typeof(float), MySqlDbType.Float);
			// Exact typeof(Enum) only; concrete enum types are handled separately in
			// CreateParameter.
			typeMap.Add(typeof(Enum), MySqlDbType.Enum);
			typeMap.Add(typeof(byte), MySqlDbType.UByte);
			// Entries in both maps should stay paired so parameter types and generated column
			// types agree.
			typeMap.Add(typeof(bool), MySqlDbType.Bit);

            stringMap.Add(typeof(DateTime), "datetime");
            stringMap.Add(typeof(Guid), "varchar(36)");
            stringMap.Add(typeof(int), "int");
            stringMap.Add(typeof(long),"bigint");
            stringMap.Add(typeof(short), "smallint");
            stringMap.Add(typeof(decimal), "decimal");
            stringMap.Add(typeof(double), "double");
            stringMap.Add(typeof(string), "text");
            stringMap.Add(typeof(float), "float");
            stringMap.Add(typeof(Enum), "enum");
            stringMap.Add(typeof(byte), "tinyint unsigned");
            stringMap.Add(typeof(bool), "bit");
        }

        protected override DataExceptionBase OnParseException(Exception error)
        {
            // All provider errors are wrapped in the same exception type, with no mapping to
            // specific data errors.
            return new DataExceptionBase(error);
        }

	}
}
