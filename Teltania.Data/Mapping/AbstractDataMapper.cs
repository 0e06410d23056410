/*
 * Caches mapping metadata produced by subclasses. Per type, it keeps an ObjectMap, a table of
 * attribute maps keyed by object attribute name, and the identifier subset of those maps.
 * GetEntity and GetAttributes call the abstract OnGetEntity and OnGetAttributes only on a cache
 * miss and store what they return. GetAttribute and OnGetIdentifiers fill the attribute cache
 * through GetAttributes when a lookup misses, then read the cache again. AddAttributeMap lets
 * subclasses insert maps directly.
 */
using System;
using System.Collections;

using Teltania.Data.Exceptions;
using Teltania.Data.Settings;

namespace Teltania.Data.Mapping
{
  public abstract class AbstractDataMapper : IDataMapper
  {
    /// <summary>
    /// Type to ObjectMap, filled by GetEntity.
    /// </summary>
    protected Hashtable mEntityCache = new Hashtable();
    // mEntityObjectAttributeCache[Type] = Hashtable
    // mEntityObjectAttributeCache[Type][ObjectAttributeName] = AttributeMap
    protected Hashtable mEntityObjectAttributeCache = new Hashtable();
    // mEntityIdentifierCache[Type] = attribute map
    protected Hashtable mEntityIdentifierCache = new Hashtable();

    protected abstract AttributeMap CreateAttributeMapInstance();

    protected abstract ObjectMap OnGetEntity(Type objectEntity);

    protected abstract AttributeMap[] OnGetAttributes(Type objectEntity);

    /// <summary>
    /// Creates the per-type table on first use. Once a type has a table here, GetAttributes serves
    /// that table and never calls OnGetAttributes or records identifiers for the type.
    /// OnGetIdentifiers then returns an empty array.
    /// </summary>
    protected void AddAttributeMap(Type objectType, AttributeMap attribute)
    {
      Hashtable objtable = null;
      if (!mEntityObjectAttributeCache.Contains(objectType))
      {
        objtable = new Hashtable();
        mEntityObjectAttributeCache.Add(objectType, objtable);
      }
      else
      {
        objtable = mEntityObjectAttributeCache[objectType] as Hashtable;
      }
      // Removes an existing map of the same name first, because Hashtable.Add throws on a
      // duplicate key. The new map replaces the old one.
      if (objtable.Contains(attribute.ObjectAttribute))
      {
        objtable.Remove(attribute.ObjectAttribute);
      }
      objtable.Add(attribute.ObjectAttribute, attribute);
    }

    /// <summary>
    /// Reads only what is already cached and returns null for an unknown type or name. It never
    /// triggers loading.
    /// </summary>
    protected AttributeMap GetObjectAttributeMap(Type objectType, string name)
    {
      AttributeMap result = null;
      if (mEntityObjectAttributeCache.Contains(objectType))
      {
        Hashtable objtable = mEntityObjectAttributeCache[objectType] as Hashtable;
        if (objtable.Contains(name))
        {
          result = objtable[name] as AttributeMap;
        }
      }
      return result;
    }

    public ObjectMap GetEntity(Type objectEntity)
    {
      ObjectMap result = null;
      if (mEntityCache.Contains(objectEntity))
      {
        result = mEntityCache[objectEntity] as ObjectMap;
      }
      else
      {
        result = OnGetEntity(objectEntity);
        // A null result is stored too, so OnGetEntity is not called again for that type.
        mEntityCache.Add(objectEntity, result);
      }
      return result;
    }

    public abstract void SetObjectAttributeValue(object target, string attribute, object value);

    public abstract void SetObjectAttributeValue(object target, AttributeMap attribute, object value);

    public abstract object GetObjectAttributeValue(object target, string attribute);

    public abstract object GetObjectAttributeValue(object target, AttributeMap attribute);

    /// <summary>
    /// Looks up the name once and, on a miss, loads the type through GetAttributes before looking
    /// again. A name still missing is logged when AutoPublishError is set. It is thrown unless
    /// SilentError is set, in which case null is returned.
    /// </summary>
    public AttributeMap GetAttribute(Type objectEntity, string name)
    {
      AttributeMap result = null;
      result = GetObjectAttributeMap(objectEntity, name);
      if (result == null)
      {
        // If the type is already cached, this only copies the existing table. A name absent from
        // it stays absent.
        GetAttributes(objectEntity);
        result = GetObjectAttributeMap(objectEntity, name);
        if (result == null)
        {
          AttributeNotFoundException exc = new AttributeNotFoundException(objectEntity, name);
          if (DataTierSettings.AutoPublishError)
          {
            Teltania.Log.Error(exc);
          }
          if (!DataTierSettings.SilentError)
          {
            throw exc;
          }
        }
      }
      return result;
    }

    public AttributeMap[] GetAttributes(Type objectEntity)
    {
      AttributeMap[] result = null;
      if (mEntityObjectAttributeCache.Contains(objectEntity))
      {
        Hashtable objtable = mEntityObjectAttributeCache[objectEntity] as Hashtable;
        // Builds a fresh array in Hashtable order, which need not match the order OnGetAttributes
        // returned.
        result = new AttributeMap[objtable.Count];
        objtable.Values.CopyTo(result, 0);
      }
      else
      {
        result = OnGetAttributes(objectEntity);
        ArrayList listIdentifier = new ArrayList();
        Hashtable objtable = new Hashtable();
        // For example, attributes Id (identifier) and Name give a table with both names and an
        // identifier array holding only Id.
        for (int i = 0; i < result.Length; i++)
        {
          // Two maps with the same ObjectAttribute make Hashtable.Add throw here, before either
          // cache is updated.
          objtable.Add(result[i].ObjectAttribute, result[i]);
          if (result[i].IsIdentifier)
          {
            listIdentifier.Add(result[i]);
          }
        }
        mEntityObjectAttributeCache.Add(objectEntity, objtable);
        AttributeMap[] idattrs = new AttributeMap[listIdentifier.Count];
        listIdentifier.CopyTo(idattrs);
        // Drops a stale identifier list first so the Add below cannot fail on an existing key.
        if (mEntityIdentifierCache.Contains(objectEntity))
        {
          mEntityIdentifierCache.Remove(objectEntity);
        }
        mEntityIdentifierCache.Add(objectEntity, idattrs);
      }
      return result;
    }

    /// <summary>
    /// Returns the cached identifier array, loading through GetAttributes on a miss. It gives an
    /// empty array when no identifier list was recorded for the type.
    /// </summary>
    protected virtual AttributeMap[] OnGetIdentifiers(Type objectEntity)
    {
      AttributeMap[] result = null;
      if (mEntityIdentifierCache.Contains(objectEntity))
      {
        result = (AttributeMap[])mEntityIdentifierCache[objectEntity];
      }
      else
      {
        GetAttributes(objectEntity);
        if (mEntityIdentifierCache.Contains(objectEntity))
        {
          result = (AttributeMap[])mEntityIdentifierCache[objectEntity];
        }
        else
        {
          result = new AttributeMap[0];
        }
      }
      return result;
    }

    public AttributeMap[] GetIdentifiers(Type objectEntity)
    {
      return this.OnGetIdentifiers(objectEntity);
    }
  }
}
