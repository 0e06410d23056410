/*
 * Base for SQL dialects. It turns attribute maps into provider parameter types and column type
 * names, and holds the dialect's SQL keyword strings and its multi-command flag. Subclasses supply
 * connections, commands, parameters and the two type tables by overriding the abstract members.
 * Both tables are built together by one MapTypes call, on the first read of either.
 * GetDataAttributeType reads the provider-type table and GetDataAttributeAsString reads the name
 * table. Unknown types go to TypeNotSupportedException.Publish, after which these lookups return
 * null when publishing is silent.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;

namespace Teltania.Data.Database.Sql.Dialect
{
	/// <summary>
	/// Cơ sở để từ đó tất cả các dialect khác thừa kế lại
	/// </summary>
	public abstract class AbstractDialect : ISqlDialect
	{
		#region Declare

		/// <summary>
		/// One mutable instance per dialect. Subclass constructors edit its fields, as
		/// AccessDialect blanks Execute.
		/// </summary>
		protected SqlDialectStrings mSqlStrings = new SqlDialectStrings();
		/// <summary>
		/// Keyed by CLR Type, with provider enum values boxed as object, such as SqlDbType.Int. It
		/// stays null until TypeMap or StringMap is first read.
		/// </summary>
		Hashtable mTypeMap;
		Hashtable mStringMap;
		/// <summary>
		/// False unless a subclass constructor sets it; MsSqlDialect sets it true.
		/// </summary>
		protected bool mSupportMultipleCommands = false;

		#endregion

		#region Abstract declaration

		public abstract IDbConnection CreateConnection();

		public abstract IDbCommand CreateCommand();

		public abstract IDataParameter CreateParameter(string paramName, Type valueType);

		/// <summary>
		/// Called once per dialect instance, with both tables empty. A duplicate Type key makes
		/// Hashtable.Add throw.
		/// </summary>
		protected abstract void MapTypes(Hashtable typeMap, Hashtable stringMap);

		#endregion

		#region Constructor

		protected AbstractDialect()
		{
		}

		#endregion

		protected Hashtable TypeMap
		{
			get
			{
				// Both tables are created and filled together, so whichever getter runs first also
				// leaves the other one ready.
				if (mTypeMap == null)
				{
					mTypeMap = new Hashtable();
					mStringMap = new Hashtable();
					MapTypes(mTypeMap, mStringMap);
				}
				return mTypeMap;
			}
		}


		protected Hashtable StringMap
		{
			get
			{
				if (mStringMap == null)
				{
					mTypeMap = new Hashtable();
					mStringMap = new Hashtable();
					MapTypes(mTypeMap, mStringMap);
				}
				return mStringMap;
			}
		}

		protected abstract object GetFixedLengthStringType();

        protected abstract string GetFixedLengthStringTypeAsString();

		#region ISqlDialect Members

        public object GetDataAttributeType(AttributeMap map)
        {
            Type attributeType = map.ObjectAttributeType;
            Hashtable typeMap = TypeMap;
            object found = null;
            // A string with a positive Size takes the fixed-length type before any other rule. A
            // Size of 0 or less falls through to the table, which gives the unbounded string type.
            if (map.Size > 0 && attributeType == typeof (string))
            {
                found = GetFixedLengthStringType();
                return found;
            }
            // Enums are looked up as int, and arrays and lists as string. Other special types keep
            // their own type for the lookup.
            if (map.IsSpecialType)
            {
                if (map.IsEnum)
                {
                    attributeType = typeof (int);
                }
                else if (map.IsArray)
                {
                    attributeType = typeof (string);
                }
                else if (map.IsList)
                {
                    attributeType = typeof (string);
                }
            }
            if (typeMap.Contains(attributeType))
            {
                found = typeMap[attributeType];
            }
            else
            {
                // Publish throws unless SilentError is on. When it is on, found stays null and
                // null is returned.
                TypeNotSupportedException.Publish(attributeType);
            }
            return found;
        }

        public string GetDataAttributeAsString(AttributeMap map)
        {
            string found = "";
            Type attributeType = map.ObjectAttributeType;
            Hashtable stringMap = StringMap;
            // Only the type name comes back, with no length. For example, a string of Size 50
            // gives "nvarchar" on MsSql or "Text" on Access, without the 50.
            if (map.Size > 0 && attributeType == typeof(string))
            {
                found = GetFixedLengthStringTypeAsString();
                return found;
            }
            if (map.IsSpecialType)
            {
                if (map.IsEnum)
                {
                    attributeType = typeof(int);
                }
                else if (map.IsArray)
                {
                    attributeType = typeof(string);
                }
                else if (map.IsList)
                {
                    attributeType = typeof(string);
                }
            }
            else
            {
                // A non-special type with no dedicated converter (TypeDescriptor yields the base
                // TypeConverter or a ReferenceConverter) is given the string column name.
                // GetDataAttributeType has no such step and looks the type up directly.
                TypeConverter t = TypeDescriptor.GetConverter(map.ObjectAttributeType);
                if (t == null || t.GetType() == typeof(TypeConverter) 
                    || t.GetType() == typeof(ReferenceConverter))
                {
                    //There is no convertion, then they will binary serializable
                    attributeType = typeof (string);
                }
            }
            if (stringMap.Contains(attributeType))
            {
                found = (string)stringMap[attributeType];
            }
            else
            {
                TypeNotSupportedException.Publish(attributeType);
            }
            return found;
        }

		public bool SupportsMultipleCommands
		{
			get
			{
				return mSupportMultipleCommands;
			}
		}

		public SqlDialectStrings SqlStrings
		{
			get
			{
				return mSqlStrings;
			}
		}


		public DataExceptionBase ParseException(Exception error)
		{
			// Delegates to the subclass, so each provider chooses how the error is wrapped.
			return OnParseException(error);
		}

		protected abstract DataExceptionBase OnParseException(Exception error);

		#endregion

	}
}
