/*
 * Dialect for Access over OLE DB. It creates OleDb connections, commands and parameters, and maps
 * CLR types both to OleDbType values and to Access column type names. AbstractDialect builds both
 * tables from MapTypes on first use, and CreateParameter reads the OleDbType table.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using Teltania.Data.Exceptions;

namespace Teltania.Data.Database.Sql.Dialect
{
	/// <summary>
	/// Summary description for AccessDialect.
	/// </summary>
	public class AccessDialect : AbstractDialect
	{
		public AccessDialect()
		{
			// Access takes no batch separator, so the default "GO" is blanked.
			SqlStrings.Execute = "";
		}


		#region AbstractDialect Members

		public override IDbConnection CreateConnection()
		{
			return new OleDbConnection();
		}

		public override IDbCommand CreateCommand()
		{
			return new OleDbCommand();
		}

		public override IDataParameter CreateParameter(string paramName, Type valueType)
		{
			OleDbParameter param = null;
			Hashtable typeMap = TypeMap;
			// Enums are checked first because enum types have no table entry. They bind as 32-bit
			// integers.
			if (valueType.IsEnum)
			{
				param = new OleDbParameter(paramName, OleDbType.Integer);
			}
			else if (typeMap.Contains(valueType))
			{
				param = new OleDbParameter(paramName, (OleDbType)typeMap[valueType]);
			}
			else if (!valueType.IsPrimitive && valueType.IsClass)
			{
				// Reference types missing from the table bind as wide text. Unmapped value types,
				// such as char, go to TypeNotSupportedException, and null is returned if that is
				// silent.
				param = new OleDbParameter(paramName, OleDbType.VarWChar);
			}
			else
			{
				TypeNotSupportedException.Publish(valueType);
			}
			return param;
		}

		protected override object GetFixedLengthStringType()
		{
			return OleDbType.VarWChar;
		}

		protected override string GetFixedLengthStringTypeAsString()
		{
			return "Text";
		}

		protected override void MapTypes(Hashtable typeMap, Hashtable stringMap)
		{
			typeMap.Add(typeof(Guid), OleDbType.Guid);
			typeMap.Add(typeof(int), OleDbType.Integer);
			typeMap.Add(typeof(long), OleDbType.BigInt);
			typeMap.Add(typeof(short), OleDbType.SmallInt);
			typeMap.Add(typeof(byte), OleDbType.UnsignedTinyInt);
			typeMap.Add(typeof(bool), OleDbType.Boolean);
			typeMap.Add(typeof(decimal), OleDbType.Currency);
			typeMap.Add(typeof(DateTime), OleDbType.Date);
			typeMap.Add(typeof(string), OleDbType.VarWChar);
			typeMap.Add(typeof(double), OleDbType.Double);
			typeMap.Add(typeof(float), OleDbType.Single);

			stringMap.Add(typeof(Guid), "guid");
			// In Access, "long" is a 32-bit integer; int and long both get this name.
			stringMap.Add(typeof(int), "long");
			stringMap.Add(typeof(long), "long");
			stringMap.Add(typeof(short), "short");
			stringMap.Add(typeof(byte), "byte");
			stringMap.Add(typeof(bool), "yesno");
			stringMap.Add(typeof(DateTime), "datetime");
			stringMap.Add(typeof(decimal), "currency");
			// Unsized strings become memo columns. Sized strings get "Text" from
			// GetFixedLengthStringTypeAsString instead.
			stringMap.Add(typeof(string), "memo");
			stringMap.Add(typeof(double), "double");
			stringMap.Add(typeof(float), "single");
		}

		protected override DataExceptionBase OnParseException(Exception error)
		{
			// The wrapper copies the error's message and the error's own inner exception.
			return new DataExceptionBase(error);
		}

		#endregion

	}
}
