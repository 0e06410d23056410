using System;
using System.Text;
using System.Data;
using Teltania.Collections;
using Teltania.Data.Exceptions;
using Teltania.Data.Query;
using Teltania.Application.Sort;
using Teltania.Data.Mapping;
using Teltania.Data.Database.Sql.Dialect;

namespace Teltania.Data.Database.Sql
{
    /// <summary>
    /// Summary description for MsSqlDatabase.
    /// </summary>
    public class MsSqlDatabase : AbstractSqlDatabase
    {
        private MsSqlDialect mDialect = new MsSqlDialect();
        public MsSqlDatabase()
        {
            this.Dialect = new MsSqlDialect();
            AlwaysCloseConnection = true;
        }

        protected override void OnInsertObject(object value, IDbCommand command, ObjectMap entity
            , AttributeMap[] attributes, bool hasAuto)
        {
            if (hasAuto)
            {
                // The first attribute flagged IsIdentifier receives the generated key.
                AttributeMap auto = null;
                for (int i = 0; i < attributes.Length; i++)
                {
                    if (attributes[i].IsIdentifier)
                    {
                        auto = attributes[i];
                        break;
                    }
                }
                if (auto == null) NoIdentifierException.Publish(entity.ObjectEntity);
                // The SELECT runs in the same command, so SCOPE_IDENTITY returns the key made by
                // this insert in this scope, unaffected by triggers or other sessions. It is
                // appended with no separator. For example, for entity Orders with key Id, the
                // added text is SELECT Id FROM Orders WHERE (Id = SCOPE_IDENTITY()).
                command.CommandText += "SELECT " + auto.DataAttribute + " FROM "
                                  + entity.DataEntity + " WHERE (" + auto.DataAttribute
                                  + " = SCOPE_IDENTITY())";
                object id = ExecuteScalar(command, false);
                // A null result leaves the object's key attribute unchanged.
                if (id != null)
                {
                    Mapper.SetObjectAttributeValue(value, auto, id);
                }
            }
            else
            {
                base.OnInsertObject(value, command, entity, attributes, hasAuto);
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

        #region Query

        /// <summary>
        /// Returns the first IsIdentifier attribute. It throws a plain Exception rather than a
        /// published one, so SilentError does not suppress it.
        /// </summary>
        private AttributeMap FindIdentifier(AttributeMap[] attributes)
        {
            AttributeMap identifier = null;
            for (int i = 0; i < attributes.Length; i++)
            {
                if (attributes[i].IsIdentifier)
                {
                    identifier = attributes[i];
                    break;
                }
            }
            if (identifier == null)
            {
                throw new Exception("Could not find any identifier from the provided attribute maps");
            }
            return identifier;
        }

        protected override void BuildSelectOneEntityClause(ObjectMap entity
            , AttributeMap[] attributes
            , Condition criteria, StringBuilder buffer
            , ArrayList valueStack
            , SelectQuery query)
        {
            // Paging applies only when both counts are zero or more. A negative count in either
            // falls back to the base clause.
            if (query != null && query.ItemsToSkip >= 0 && query.ItemsToTake >= 0)
            {
                // The identifier is looked up even when an order is given, so paging always needs
                // an identifier attribute.
                AttributeMap identifier = FindIdentifier(attributes);
                // Rows are numbered and cut in the requested order, else by identifier.
                StringBuilder order = new StringBuilder();
                if (query.OrderByClause != null && query.OrderByClause.Count > 0)
                {
                    for (int i = 0; i < query.OrderByClause.Count; i++)
                    {
                        if (i > 0) order.Append(", ");
                        // Field names are written as given, without brackets. Ascending relies on
                        // SQL's default direction, and descending adds DESC.
                        if (query.OrderByClause[i].Direction == SortDirection.Ascending)
                        {
                            order.Append(query.OrderByClause[i].FieldName);
                        }
                        else
                        {
                            order.Append(query.OrderByClause[i].FieldName + " DESC ");
                        }
                    }
                }
                else
                {
                    // Without an order, rows are numbered by the identifier.
                    order.Append(identifier.DataAttribute);
                }

                buffer.AppendLine("With SQLPaging");
                buffer.AppendLine("AS");
                buffer.AppendLine("(");
                // The inner query keeps only the first skip+take rows, and the outer WHERE drops
                // the first skip of them. For example, with skip 20 and take 10, TOP 30 numbers
                // rows 1 to 30, and ResultNum > 20 returns rows 21 to 30.
                buffer.AppendLine("\tSELECT TOP " + (query.ItemsToTake + query.ItemsToSkip));
                // The same order drives ROW_NUMBER and the inner ORDER BY, so TOP and the
                // numbering select the same rows.
                buffer.Append("\tResultNum = ROW_NUMBER() OVER (ORDER BY " + order + "), ");
                BuildColumnNames(attributes, buffer, "");
                buffer.AppendLine();
                buffer.AppendLine("\tFROM [" + entity.DataEntity + "]");
                if (criteria != null)
                {
                    // The criteria sit after FROM inside the common table expression, so rows are
                    // filtered before they are numbered and counted.
                    buffer.AppendLine("WHERE " + ParseCondition(criteria, valueStack));
                }
                buffer.AppendLine("\tORDER BY " + order);
                buffer.AppendLine(")");
                buffer.Append("SELECT ");
                BuildColumnNames(attributes, buffer, "");
                buffer.AppendLine();
                buffer.AppendLine("FROM SQLPaging");
                buffer.AppendLine("WHERE ResultNum > " + query.ItemsToSkip);
                // Ordering by ResultNum returns the page in its numbered order.
                buffer.Append("ORDER BY ResultNum");
            }
            else
            {
                base.BuildSelectOneEntityClause(entity, attributes, criteria, buffer, valueStack, query);
            }
        }

        #endregion
    }
}
