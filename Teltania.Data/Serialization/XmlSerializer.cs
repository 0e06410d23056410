using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

namespace Teltania.Serialization
{
	/// <summary>
	/// Writes a value as XML: each element names the type of its value, lists and arrays hold one
	/// Item element per item, and objects one element per public field or property that carries
	/// every RequiredAttributes attribute.
	/// </summary>
	public class XmlSerializer : ISerializer
	{
		/// <summary>
		/// When null, no attribute filter applies. Otherwise a member must be marked with the type
		/// of every attribute in the array.
		/// </summary>
		private Attribute[] mRequiredAttributes;
		private bool mIncludeProperties = true;
		private bool mIncludeFields = true;

		public Attribute[] RequiredAttributes
		{
			get { return mRequiredAttributes; }
			set { mRequiredAttributes = value; }
		}

		public bool IncludeProperties
		{
			get { return mIncludeProperties; }
			set { mIncludeProperties = value; }
		}

		public bool IncludeFields
		{
			get { return mIncludeFields; }
			set { mIncludeFields = value; }
		}

		public SerializationResult Serialize(object value)
		{
			return new SerializationResult(ToDocument(value).OuterXml);
		}

		public object Deserialize(string value)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(value);
			return ReadValue(doc.DocumentElement);
		}

		public void Save(string path, object value)
		{
			ToDocument(value).Save(path);
		}

		public object Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return ReadValue(doc.DocumentElement);
		}

		private XmlDocument ToDocument(object value)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Value");
			doc.AppendChild(root);
			WriteValue(root, value);
			return doc;
		}

		private static bool IsSimple(Type type)
		{
			// A value of one of these types is written as a single text node. Any other value is
			// treated as a list or as an object with members.
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
		}

		private ArrayList GetMembers(Type type)
		{
			ArrayList result = new ArrayList();
			foreach (MemberInfo mi in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				// Readonly fields, properties lacking a getter or a setter, and indexers are left
				// out, so every member that is written can be set again by ReadValue.
				bool include = (mIncludeFields && mi is FieldInfo && !((FieldInfo)mi).IsInitOnly)
					|| (mIncludeProperties && mi is PropertyInfo && ((PropertyInfo)mi).CanRead
						&& ((PropertyInfo)mi).CanWrite && ((PropertyInfo)mi).GetIndexParameters().Length == 0);
				// Only each attribute's type is checked, not its property values. The loop stops
				// at the first attribute the member lacks.
				for (int i = 0; include && mRequiredAttributes != null && i < mRequiredAttributes.Length; i++)
				{
					include = mi.IsDefined(mRequiredAttributes[i].GetType(), true);
				}
				if (include)
				{
					result.Add(mi);
				}
			}
			return result;
		}

		private void WriteValue(XmlElement element, object value)
		{
			if (value == null)
			{
				element.SetAttribute("null", "true");
				return;
			}
			Type type = value.GetType();
			// ReadValue later hands this name, which has no assembly part, to TypeFinder, so the
			// type's assembly must already be loaded when reading.
			element.SetAttribute("type", type.FullName);
			if (value is DateTime)
			{
				// DateTime must be tested before IsSimple, which also accepts it. The round-trip
				// format keeps its Kind and full tick precision.
				element.InnerText = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			else if (IsSimple(type))
			{
				element.InnerText = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
			}
			else if (value is IList)
			{
				// Any IList, arrays included, is written as one Item element per entry in list
				// order. The list object's own members are not written.
				foreach (object item in (IList)value)
				{
					XmlElement child = element.OwnerDocument.CreateElement("Item");
					element.AppendChild(child);
					WriteValue(child, item);
				}
			}
			else
			{
				foreach (MemberInfo mi in GetMembers(type))
				{
					// Encoding turns member names that are not valid XML names into valid element
					// names. ReadValue encodes the same way to find them.
					XmlElement child = element.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(mi.Name));
					element.AppendChild(child);
					WriteValue(child, mi is FieldInfo ? ((FieldInfo)mi).GetValue(value) : ((PropertyInfo)mi).GetValue(value, null));
				}
			}
		}

		private object ReadValue(XmlElement element)
		{
			// The null marker is checked first and wins over any type attribute.
			if (element.GetAttribute("null") == "true")
			{
				return null;
			}
			string typeName = element.GetAttribute("type");
			Type type = TypeFinder.GetType(typeName);
			if (type == null)
			{
				// If Publish returns, this element reads as null.
				Teltania.Exceptions.TypeNotFoundException.Publish(typeName);
				return null;
			}
			object result;
			if (type == typeof(DateTime))
			{
				result = XmlConvert.ToDateTime(element.InnerText, XmlDateTimeSerializationMode.RoundtripKind);
			}
			else if (IsSimple(type))
			{
				result = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(element.InnerText);
			}
			else if (typeof(IList).IsAssignableFrom(type))
			{
				// Only element children are read, so whitespace and comments between Item elements
				// are ignored.
				ArrayList items = new ArrayList();
				foreach (XmlNode node in element.ChildNodes)
				{
					if (node is XmlElement)
					{
						items.Add(ReadValue((XmlElement)node));
					}
				}
				if (type.IsArray)
				{
					// Creating the array from the element type gives the exact array type, and the
					// collected items are copied in document order.
					Array array = Array.CreateInstance(type.GetElementType(), items.Count);
					items.CopyTo(array);
					result = array;
				}
				else
				{
					// Other list types need a public parameterless constructor, and items are
					// added in document order.
					IList list = (IList)Activator.CreateInstance(type);
					foreach (object item in items)
					{
						list.Add(item);
					}
					result = list;
				}
			}
			else
			{
				// The true argument lets types with only a non-public parameterless constructor be
				// created.
				result = Activator.CreateInstance(type, true);
				foreach (MemberInfo mi in GetMembers(type))
				{
					// The indexer returns the first child element with that name, or null. Members
					// that have no element keep the values the constructor gave them.
					XmlElement child = element[XmlConvert.EncodeLocalName(mi.Name)];
					if (child != null)
					{
						object val = ReadValue(child);
						if (mi is FieldInfo)
						{
							((FieldInfo)mi).SetValue(result, val);
						}
						else
						{
							((PropertyInfo)mi).SetValue(result, val, null);
						}
					}
				}
			}
			return result;
		}
	}
}
