using System.Data;
using Teltania.Data.Mapping;
using Teltania.Collections;
using Teltania.Data.Exceptions;
using Teltania.Data.Database.Sql.Dialect;

namespace Teltania.Data.Database.Sql
{
	/// <summary>
	/// Summary description for AccessDatabase.
	/// </summary>
	public class AccessDatabase : AbstractSqlDatabase
	{
		/// <summary>
		/// After the insert, the new key is read back as @@IDENTITY, the key of the last insert on
		/// this connection, whatever other connections insert meanwhile.
		/// </summary>
		protected override void OnInsertObject(object value, IDbCommand command, ObjectMap entity
			, AttributeMap[] attributes, bool hasAuto)
		{
			if (hasAuto)
			{
				AttributeMap auto = null;
				for (int i = 0; i < attributes.Length; i++)
				{
					if (attributes[i].IsIdentifier)
					{
						auto = attributes[i];
						break;
					}
				}
				// If publishing does not throw because errors are silenced, auto stays null and
				// the lines below dereference it.
				if (auto == null) NoIdentifierException.Publish(entity.ObjectEntity);
				// The insert must run before the key query, and both on one open connection,
				// because @@IDENTITY belongs to the connection.
				bool alwaysClose = AlwaysCloseConnection;
				AlwaysCloseConnection = false;
				object id = null;
				try
				{
					ExecuteNonQuery(command, false);
					IDbCommand get = Dialect.CreateCommand();
					get.CommandText = "SELECT @@IDENTITY";
					id = ExecuteScalar(get, true);
				}
				finally
				{
					AlwaysCloseConnection = alwaysClose;
					CleanupConnection();
				}
				// A null result leaves the object's identifier untouched.
				if (id != null)
				{
					Mapper.SetObjectAttributeValue(value, auto, id);
				}
			}
			else
			{
				base.OnInsertObject (value, command, entity, attributes, hasAuto);
			}
		}

		#region IDatabase Members

		public override void Refresh()
		{
		}

		public override void Flush()
		{

		}


		#endregion

        public AccessDatabase()
        {
            Dialect = new AccessDialect();
        }
    }
}
