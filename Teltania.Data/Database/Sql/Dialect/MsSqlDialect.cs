/*
 * Dialect for SQL Server through SqlClient. It creates SqlConnection, SqlCommand and SqlParameter
 * objects, and maps CLR types to SqlDbType values and to SQL Server column type names. It allows
 * several commands per batch and keeps the default SqlDialectStrings, including "GO" and bracket
 * quoting. Strings use ntext when unsized and nvarchar when sized, and decimal maps to money.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;

namespace Teltania.Data.Database.Sql.Dialect
{
    /// <summary>
    /// Summary description for MsSqlDialect.
    /// </summary>
    public class MsSqlDialect : AbstractDialect
    {
        
        public MsSqlDialect()
            : base()
        {
            // Lets callers send several statements in one command text. MsSqlDatabase does this
            // when it appends a SELECT to an insert.
            mSupportMultipleCommands = true;
        }

        #region AbstractDialect Members

        public override IDbConnection CreateConnection()
        {
            return new SqlConnection();
        }

        public override IDbCommand CreateCommand()
        {
            return new SqlCommand();
        }

        public override IDataParameter CreateParameter(string paramName, Type valueType)
        {
            SqlParameter param = null;
            Hashtable typeMap = TypeMap;
            // Order matters: enum comes first (bound as int), then string, both before the table.
            // So the table's NText entry for string is never used for parameters.
            if (valueType.IsEnum)
            {
                param = new SqlParameter(paramName, SqlDbType.Int);
            }
            else if (valueType == typeof(string))
            {
                // No SqlDbType is given here, so SqlClient infers the type from the value assigned
                // later.
                param = new SqlParameter();
                param.ParameterName = paramName;
            }
            else if (typeMap.Contains(valueType))
            {
                param = new SqlParameter(paramName, (SqlDbType)typeMap[valueType]);
            }
            else if (!valueType.IsPrimitive && valueType.IsClass)
            {
                // Unmapped reference types bind as text. Unmapped value types, such as byte, which
                // has no entry here, go to TypeNotSupportedException and yield null if that is
                // silent.
                param = new SqlParameter(paramName, SqlDbType.Text);
            }
            else
            {
                Exceptions.TypeNotSupportedException.Publish(valueType);
            }
            return param;
        }

        protected override object GetFixedLengthStringType()
        {
            return SqlDbType.NVarChar;
        }

        protected override string GetFixedLengthStringTypeAsString()
        {
            return "nvarchar";
        }

        protected override void MapTypes(Hashtable typeMap, Hashtable stringMap)
        {
            typeMap.Add(typeof(System.Guid), SqlDbType.UniqueIdentifier);
            typeMap.Add(typeof(int), SqlDbType.Int);
            typeMap.Add(typeof(long), SqlDbType.BigInt);
            typeMap.Add(typeof(short), SqlDbType.SmallInt);
            typeMap.Add(typeof(bool), SqlDbType.Bit);
            typeMap.Add(typeof(DateTime), SqlDbType.DateTime);
            // decimal is stored as money, which keeps four decimal places.
            typeMap.Add(typeof(decimal), SqlDbType.Money);
            // GetDataAttributeType uses this entry for unsized strings, while parameters skip it.
            typeMap.Add(typeof(string), SqlDbType.NText);
            typeMap.Add(typeof(double), SqlDbType.Float);
            typeMap.Add(typeof(float), SqlDbType.Real);

            stringMap.Add(typeof(System.Guid), "uniqueidentifier");
            stringMap.Add(typeof(int), "int");
            stringMap.Add(typeof(long), "bigint");
            stringMap.Add(typeof(short), "smallint");
            stringMap.Add(typeof(bool), "bit");
            stringMap.Add(typeof(DateTime), "datetime");
            stringMap.Add(typeof(decimal), "money");
            stringMap.Add(typeof(string), "ntext");
            stringMap.Add(typeof(double), "float");
            stringMap.Add(typeof(float), "real");
        }

        protected override Exceptions.DataExceptionBase OnParseException(Exception error)
        {
            return new Exceptions.DataExceptionBase(error);
        }

        #endregion
    }
}
