/*
 * Reads and writes one mapped member of an object by reflection, through a FieldInfo or
 * PropertyInfo assigned via MemberInfo. Some values pass through Serialize on read and Deserialize
 * on write: those of list or array members, and those of types whose converter is exactly
 * TypeConverter or ReferenceConverter. All other values pass unchanged.
 */
using System;
using System.Reflection;

namespace Teltania.Data.Mapping
{
  public class ReflectionAttributeMap : AttributeMap
  {
    private FieldInfo fi;
    private PropertyInfo pi;

    /// <summary>
    /// Reads the field when one is set, otherwise the property without index arguments. If
    /// serializing fails, CanNotSerializableException.Publish is called; if it returns, the raw
    /// member value is returned.
    /// </summary>
    public object GetValue(object target)
    {
      object result = null;
      if (fi != null)
      {
        result = fi.GetValue(target);
      }
      else
      {
        result = pi.GetValue(target, null);
      }
      object o = result;
      try
      {
        if (IsList || IsArray)
        {
          result = Serialize(o);
        }
        else
        {
          System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(ObjectAttributeType);
          // A converter of exactly one of these two types is treated as having no specific
          // conversion, so the value is serialized instead.
          if (tc == null || tc.GetType() == typeof(System.ComponentModel.TypeConverter) || tc.GetType() == typeof(System.ComponentModel.ReferenceConverter))
          {
            result = Serialize(o);
          }
        }
      }
      catch (Exception)
      {
        Exceptions.CanNotSerializableException.Publish(o);
      }
      return result;
    }

    public void SetValue(object target, object value)
    {
      // A non-string value becomes null here, so Deserialize receives null in that case.
      string s = value as string;
      try
      {
        if (IsList || IsArray)        
        {
          value = Deserialize(s);
        }
        else
        {
          System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(ObjectAttributeType);
          if (tc == null || tc.GetType() == typeof(System.ComponentModel.TypeConverter) || tc.GetType() == typeof(System.ComponentModel.ReferenceConverter))
          {
            value = Deserialize(s);
          }
        }
      }
      catch (Exception)
      {
        // When the error is silenced the member keeps its value.
        Exceptions.CanNotDeserializableException.Publish(s);
        return;
      }
      // The field wins when both a field and a property have been assigned.
      if (fi != null)
      {
        fi.SetValue(target, value);
      }
      else
      {
        pi.SetValue(target, value, null);
      }
    }

    public System.Reflection.MemberInfo MemberInfo
    {
      get
      {
        if (fi != null)
        {
          return fi;
        }
        else
        {
          return pi;
        } 
      }
      // A FieldInfo sets the field slot. Any other MemberInfo goes to the property slot through an
      // as-cast, so a non-property member leaves it null. The previously set slot is not cleared.
      set
      {
        if (value is FieldInfo)
        {
          fi = value as FieldInfo;
        }
        else
        {
          pi = value as PropertyInfo;
        }
      }
    }
  }
}
