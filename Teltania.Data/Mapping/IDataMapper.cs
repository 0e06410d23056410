using System;

namespace Teltania.Data.Mapping
{
	/// <summary>
	/// Defines a generic interface for all classes that are supposed to
	/// provide information about how to map between database structure (including
	/// the exact table/column names) and a .NET class structure (How an object
	/// instance can be saved.
	/// </summary>
	public interface IDataMapper
	{
		/// <summary>
		/// Returns the ObjectMapInfo that describes the mapping information for 
		/// a specific object, inlcuding generic information like whether the object
		/// should be persisted to a database table.
		/// </summary>
		/// <param name="objectEntity"></param>
		/// <returns></returns>
		ObjectMap GetEntity( Type objectEntity );

		/// <summary>
		/// All mapped attributes of the type, identifiers included.
		/// </summary>
		AttributeMap[] GetAttributes( Type objectEntity );

		/// <summary>
		/// Looks up one mapped attribute of the type by its name.
		/// </summary>
		AttributeMap GetAttribute( Type objectEntity, string name );

		/// <summary>
		/// The attributes that make up the object's identity; a composite key gives more than one.
		/// </summary>
		AttributeMap[] GetIdentifiers ( Type objectEntity );

		/// <summary>
		/// Sets the attribute value within an object. Typically used by a data provider
		/// that returns a list of objects for a given search criteria.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="attribute"></param>
		/// <param name="value"></param>
		void	SetObjectAttributeValue( object target, string attribute, object value );

		/// <summary>
		/// Same as the name-based overload, but with the mapping already resolved so no lookup by
		/// name is needed.
		/// </summary>
		void	SetObjectAttributeValue( object target, AttributeMap attribute, object value  );

		/// <summary>
		/// Returns the value of the attribute for a target.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="attribute"></param>
		/// <returns></returns>
		object GetObjectAttributeValue(object target, string attribute);

		/// <summary>
		/// Reads through an already resolved mapping, mirroring the setter above.
		/// </summary>
		object GetObjectAttributeValue(object target, AttributeMap attribute);
	}
}
