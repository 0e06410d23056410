/*
 * Describes one SELECT column: a field name that defaults to "*", and a SelectType that
 * SelectInfoCollection.ToString uses to wrap the name, giving for example Max(Price).
 */
using System;

namespace Teltania.Data.Query
{
	public class SelectInfo
	{
        private SelectType mType;
        private String mFieldName = "*";
        
        public String FieldName
        {
            get { return mFieldName; }
            set { mFieldName = value; }
        }

        public SelectType Type 
        {
            get { return mType; }
            set { mType = value; }
        }

        public SelectInfo()
        {
        }

        public SelectInfo( String fieldName ) 
        {
            mFieldName = fieldName;
        }

        public SelectInfo( String fieldName, SelectType type ) 
        {
            mFieldName = fieldName; 
            mType = type;
        }
	}
}
