/*
 * Turns a nested XML file into a flat list of objects of ObjectType. Load reads Filename and turns
 * each element below the root into a new instance whose properties or fields are set from its
 * attributes. A nested element first copies its parent's reflected members except the identifier
 * and gets the parent's identifier in its parent-identifier member. ObjectType must be set before
 * Load; Results lists parents before their children.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Data;
using System.IO;
using System.ComponentModel;

using Teltania.Exceptions;
using Teltania;
using Teltania.Reflection;
 
namespace Teltania.Data.Settings
{
	/// <summary>
	/// Summary description for NestedObjectLoader.
	/// </summary>
	public class NestedObjectLoader
	{
		#region Variables
		private string mFilename = string.Empty;
		private Type mObjectType;
		private IList mResults;
		private MemberInfoCollection mis;
		/// <summary>
		/// Compared case-insensitively; CloneProperties skips this member and ParseElement copies
		/// its parent value into the member named by ParentIdName.
		/// </summary>
		private string mIdName = "ID";
		private string mParentIdName = "ParentID";
		#endregion

		#region Properties

		public string IdName
		{
			get { return mIdName; }
			set { mIdName = value; }
		}

		public string ParentIdName
		{
			get { return mParentIdName; }
			set { mParentIdName = value; }
		}

		public string Filename
		{
			get {return mFilename; }
			set { mFilename = value; }
		}

		public Type ObjectType
		{
			get { return mObjectType; }
			// A new type needs its own member list, so the cached one is dropped.
			set { mObjectType = value; mis = null; }
		}

		public IList Results
		{
			get { return mResults; }
		}
		
		#endregion

		public void Load(string filename)
		{
			mFilename = filename;

			Load();

		}

		public void Load()
		{
			if (mObjectType == null)
			{
				NullOrEmptyException.Publish("ObjectType");
			}

			if (File.Exists(mFilename))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs or other external resources named by the file are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(mFilename);

				Parse(doc);
			}
			else
			{
				Teltania.Exceptions.FileNotFoundException.Publish(mFilename);
			}
		}

		private void Parse(XmlDocument doc)
		{
			// Replaced on every parse, so a second Load drops earlier results.
			mResults = new ArrayList();

			// Only element nodes count; the root element gives no object itself, only the elements
			// beneath it do.
			for (int i = 0; i < doc.ChildNodes.Count; i++)
			{
				if (doc.ChildNodes[i] is XmlElement)
				{
					ParseChildren((XmlElement)doc.ChildNodes[i], null);
				}
			}
		}

		private void CloneProperties(object parent, object child)
		{
			// The member list is gathered once per ObjectType and reused for every clone.
			if (mis == null)
			{
				ObjectReflector or = new ObjectReflector();
				mis = or.GetMembers(mObjectType, true, true, typeof(SavableAttribute), false, true);
			}

			string idName = mIdName.ToUpper();

			for (int i = 0; i < mis.Count; i++)
			{
				System.Reflection.MemberInfo mi = mis[i];

				// The child keeps its own ID; the other reflected members start as the parent's,
				// then ParseElement overwrites the parent ID and any attribute-set members.
				if (mi.Name.ToUpper() != idName)
				{
					if (mi is PropertyInfo)
					{
						PropertyInfo p = (PropertyInfo)mi;

						object val = p.GetValue(parent, null);
						p.SetValue(child, val, null);

					}
					else
						if (mi is FieldInfo)
					{
						FieldInfo f = (FieldInfo)mi;

						object val = f.GetValue(parent);
						f.SetValue(child, val);

					}
				}
			}
		}

		private void ParseChildren(XmlElement element, object parent)
		{
			for (int i = 0; i < element.ChildNodes.Count; i++)
			{
				if (element.ChildNodes[i] is XmlElement)
				{
					XmlElement el = (XmlElement)element.ChildNodes[i];

					ParseElement(el, parent);
				}
			}
		}

		private void ParseElement(XmlElement element, object parent)
		{
			// ObjectType needs a public parameterless constructor.
			object childObj = Activator.CreateInstance(mObjectType);

			FieldInfo f = null;
			PropertyInfo p = null;
			object parentVal = null;

			#region Parent Properties
			if (parent != null)
			{
				//First copy parent properties
				CloneProperties(parent, childObj);

				// Establish parent ID
				parentVal = null;
				p = mObjectType.GetProperty(mIdName, BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.Instance | BindingFlags.IgnoreCase);

				// Property first, then field; if neither exists parentVal stays null. A parent
				// with ID 5 gives its child ParentID 5.
				if (p != null)
				{
					parentVal = p.GetValue(parent, null);
				}
				else
				{
					f = mObjectType.GetField(mIdName, BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.Instance | BindingFlags.IgnoreCase);

					if (f != null)
					{
						parentVal = f.GetValue(parent);
					}
				}

				//Set child parentid to actual parent ID
				p = mObjectType.GetProperty(mParentIdName, BindingFlags.Public | BindingFlags.NonPublic
					| BindingFlags.Instance | BindingFlags.IgnoreCase);

				if (p != null)
				{
					p.SetValue(childObj, parentVal, null);
				}
				else
				{
					f = mObjectType.GetField(mParentIdName, BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.Instance | BindingFlags.IgnoreCase);

					if (f != null)
					{
						f.SetValue(childObj, parentVal);
					}
				}
			}
			#endregion

			#region Element Attributes
			// Each attribute names a property or field, ignoring case; its text passes through
			// that member type's TypeConverter, so Level="3" on an int stores 3.
			for (int i = 0; i < element.Attributes.Count; i++)
			{
				XmlAttribute at = element.Attributes[i];

				Type valueType = null;

				object attributeValue = null;

				p = mObjectType.GetProperty(at.Name, BindingFlags.Public | BindingFlags.NonPublic
					| BindingFlags.Instance | BindingFlags.IgnoreCase);

				if (p != null)
				{
					valueType = p.PropertyType;
				}
				else
				{
					f = mObjectType.GetField(at.Name, BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.Instance | BindingFlags.IgnoreCase);

					if (f != null)
					{
						valueType = f.FieldType;
					}
				}

				if (valueType != null)
				{
					TypeConverter converter = TypeDescriptor.GetConverter(valueType);
					attributeValue = converter.ConvertFromString(at.Value);
				}
				else
				{
					MemberNotFoundException.Publish(at.Name);
				}

				// A null conversion result is not written, so the member keeps its copied or
				// default value.
				if (attributeValue != null)
				{
					if (p != null)
					{
						p.SetValue(childObj, attributeValue, null);
					}
					else if (f != null)
					{
						f.SetValue(childObj, attributeValue);
					}
				}
			}
			#endregion

			// Added before its children are parsed, so every parent precedes its descendants in
			// Results.
			mResults.Add(childObj);

			// Recursion passes this object as the parent of its nested elements, chaining IDs
			// through any depth.
			ParseChildren(element, childObj);
		}

		
		
	}
}
