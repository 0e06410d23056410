/*
 * Keeps persistent objects in memory, with one Hashtable per object type that maps identifier to
 * object. CanCache decides from a type's CachedAttribute whether its objects are kept; only
 * CacheMode.All caches, and the mode is remembered per type. Save stores an object under its
 * current identifier, Find and Remove look up by identifier, and Clear drops both the objects and
 * the remembered modes.
 */
using System;
using System.Collections;

using Teltania.Application;

namespace Teltania.Data.Persistence
{
  public class PersistentCache : IPersistentCache
  {
    private Hashtable mObjectByTypes = new Hashtable();
    private Hashtable mCacheModes = new Hashtable();

    /// <summary>
    /// Creates and registers an empty table on first request, so Find, Remove and Clear(Type) on an
    /// unseen type add an empty entry.
    /// </summary>
    protected Hashtable GetObjectCache(Type objectType)
    {
      Hashtable objtable = null;
      if (mObjectByTypes.Contains(objectType))
      {
        objtable = (Hashtable) mObjectByTypes[objectType];
      }
      else
      {
        objtable = new Hashtable();
        mObjectByTypes.Add(objectType, objtable);
      }
      return objtable;
    }

    /// <summary>
    /// Reads the first CachedAttribute found, including inherited ones. A type without the
    /// attribute returns false and is not recorded, so its attributes are read again on every call.
    /// </summary>
    public virtual bool CanCache(IPersistentObject value)
    {
      bool result = false;
      Type t_value = value.GetType();
      if (mCacheModes.Contains(t_value))
      {
        CacheMode mode = (CacheMode) mCacheModes[t_value];
        result = (mode == CacheMode.All);
      }
      else
      {
        object[] attributes = t_value.GetCustomAttributes(typeof(CachedAttribute), true);
        if (attributes != null && attributes.Length > 0)
        {
          CachedAttribute attr = (CachedAttribute) attributes[0];
          CacheMode mode = attr.Mode;
          result = (mode == CacheMode.All);
          mCacheModes.Add(t_value, mode);
        }
      }
      return result;
    }

    public void Save(IPersistentObject value)
    {
      // Objects of types that cannot be cached are ignored.
      if (CanCache(value))
      {
        Hashtable keys = GetObjectCache(value.GetType());
        object id = value.GetIdentifier();
        // An object saved again under a new identifier, such as an auto id read back after an
        // insert, leaves no other key pointing at it.
        object oldId = null;
        // Linear scan by reference. For example, an object cached under 0 and saved again with id
        // 17 loses key 0 before being added under 17.
        foreach (DictionaryEntry entry in keys)
        {
          if (entry.Value == value)
            oldId = entry.Key;
        }
        if (oldId != null)
        {
          keys.Remove(oldId);
        }
        // A different object already held under this identifier is replaced.
        if (keys.Contains(id))
        {
          keys.Remove(id);
        }
        keys.Add(id, value);
      }
    }

    /// <summary>
    /// Does not consult CanCache and returns null on a miss. Keys match by Equals and GetHashCode,
    /// so a boxed int 5 does not find an entry stored under a long 5.
    /// </summary>
    public IPersistentObject Find(Type objectType, object id)
    {
      IPersistentObject result = null;
      Hashtable keys = GetObjectCache(objectType);
      if (keys.Contains(id))
      {
        result = (IPersistentObject)keys[id];
      }
      return result;
    }

    /// <summary>
    /// Looks up by the object's current identifier only, and removes whatever object is stored
    /// there.
    /// </summary>
    public void Remove(IPersistentObject value)
    {
      Hashtable keys = GetObjectCache(value.GetType());
      object id = value.GetIdentifier();
      if (keys.Contains(id))
      {
        keys.Remove(id);
      }
    }

    /// <summary>
    /// Also forgets the remembered modes, so CanCache reads attributes again afterwards.
    /// </summary>
    public void Clear()
    {
      mObjectByTypes.Clear();
      mCacheModes.Clear();
    }

    public void Clear(Type objectType)
    {
      Hashtable keys = GetObjectCache(objectType);
      keys.Clear();
    }

    /// <summary>
    /// Logs each type in its own nested Log.Start/Log.End scope inside an outer scope, one debug
    /// line per cached object.
    /// </summary>
    public void Debug_LogContents()
    {
      ICollection typeList = mObjectByTypes.Keys;
      object id = Log.Start("Persistent Cache");
      foreach (Type t in typeList)
      {
        object id2 = Log.Start(t.Name);
        Hashtable keys = (Hashtable)mObjectByTypes[t];
        ICollection objectList = keys.Values;
        foreach (object o in objectList)
        {
          if (o is IPersistentObject)
          {
            IPersistentObject ipo = (IPersistentObject)o;
            object key = ipo.GetIdentifier();
            Log.Debug(String.Format("ID: {0} - Modified: {1} - Persistent: {2} - Object: {3}", key, ipo.Modified, ipo.Persistent, ipo));
          }
          else
          {
            Log.Debug(String.Format("{0}", o));
          }
        }
        Log.End(id2);
      }
      Log.End(id);
    }
  }
}
