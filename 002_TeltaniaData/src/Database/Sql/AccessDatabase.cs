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
		/// After the insert, the new key is read back as the column maximum, so the read assumes
		/// the just-inserted row holds the highest identifier value in the table.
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
				// The insert must run before the MAX query, otherwise the read returns the
				// previous highest key.
				ExecuteNonQuery(command, false);
				IDbCommand get = Dialect.CreateCommand();
				get.CommandText = "SELECT MAX(" + auto.DataAttribute + ") FROM " + entity.DataEntity;
				object id = ExecuteScalar(get, true);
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
