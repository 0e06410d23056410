using System;
using System.Data;

using Teltania.Exceptions;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;

namespace Teltania.Data.Database.Sql.Dialect
{
	/// <summary>
	/// ISqlDialect desribes what a specific type of Sql Dialect can do.
	/// </summary>
	public interface ISqlDialect
	{
		/// <summary>
		/// Each dialect supplies the connection, command and parameter objects for its database
		/// provider.
		/// </summary>
		IDbConnection CreateConnection();
		IDbCommand CreateCommand();
		IDataParameter CreateParameter(string paramName, Type valueType);

		object	GetDataAttributeType(AttributeMap map);
		string	GetDataAttributeAsString (AttributeMap map);
		/// <summary>
		/// When false, commands have to be sent to the database one at a time.
		/// </summary>
		bool	SupportsMultipleCommands {get; }

		SqlDialectStrings SqlStrings{get;}

		/// <summary>
		/// Converts a provider exception into the data layer's own exception type.
		/// </summary>
		DataExceptionBase ParseException(Exception error);
	}
}
