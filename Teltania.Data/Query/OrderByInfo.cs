/*
 * Pairs a field name with a SortDirection for one ORDER BY entry. The constructors without a
 * direction leave Direction at the enum's default value.
 */
using System;
using Teltania.Application.Sort;

namespace Teltania.Data.Query
{
    public class OrderByInfo
    {
        private String mFieldName;
        private SortDirection mDirection;

        public String FieldName
        {
            get { return mFieldName; }
            set { mFieldName = value; }
        }

        public SortDirection Direction
        {
            get { return mDirection; }
            set { mDirection = value; }
        }

        public OrderByInfo()
        {
        }

        public OrderByInfo(String fieldName)
        {
            mFieldName = fieldName;
        }

        public OrderByInfo(String fieldName, SortDirection direction)
        {
            mFieldName = fieldName;
            mDirection = direction;
        }
    }
}
